// Stand-in for the DYMO Label Framework (DYMO.Label.Framework), which needs DYMO's software and
// LabelWriter printers. It reads a .label XML template (objects under ObjectInfo, each with a Name
// and Bounds in twips), keeps text and PNG values, renders them with System.Drawing, and lists as
// printers the folders of a spool folder (DYMO_SPOOL_FOLDER, else "DymoPrinters" beside the
// program); printing writes one PNG per copy into the printer's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZXing;

namespace DYMO.Label.Framework
{
    public enum FlowDirection
    {
        LeftToRight = 0,
        RightToLeft = 1
    }

    public interface ILabelObject { }
    public interface ITextObject : ILabelObject { }
    public interface IAddressObject : ILabelObject { }
    public interface IImageObject : ILabelObject { }
    public interface IBarcodeObject : ILabelObject { }
    public interface ICircularTextObject : ILabelObject { }
    public interface ICounterObject : ILabelObject { }
    public interface IDateTimeObject : ILabelObject { }
    public interface IShapeObject : ILabelObject { }

    public interface IPrintParams
    {
        int Copies { get; set; }
        string JobTitle { get; set; }
        FlowDirection FlowDirection { get; set; }
    }

    public class LabelWriterPrintParams : IPrintParams
    {
        public int Copies { get; set; } = 1;
        public string JobTitle { get; set; }
        public FlowDirection FlowDirection { get; set; }
    }

    public interface ILabelRenderParams
    {
        FlowDirection FlowDirection { get; set; }
    }

    public class LabelRenderParams : ILabelRenderParams
    {
        public FlowDirection FlowDirection { get; set; }
    }

    public interface IPrinter
    {
        string Name { get; }
        bool IsConnected { get; }
    }

    public interface IPrinters : IEnumerable
    {
    }

    public interface ILabel
    {
        string[] ObjectNames { get; }
        void SetObjectText(string objectName, string text);
        void SetImagePngData(string objectName, Stream pngData);
        ILabelObject GetObjectByName(string objectName);
        void Print(string printerName, IPrintParams printParams);
        byte[] RenderAsPng(IPrinter printer, ILabelRenderParams renderParams);
    }

    public static class Framework
    {
        private static string SpoolFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("DYMO_SPOOL_FOLDER");
                return string.IsNullOrWhiteSpace(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DymoPrinters") : folder;
            }
        }

        public static ILabel Open(string fileName)
        {
            return new Label(XDocument.Load(fileName));
        }

        public static IPrinters GetPrinters()
        {
            var folders = Directory.Exists(SpoolFolder) ? Directory.GetDirectories(SpoolFolder).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            return new Printers(folders.Select(f => new Printer(f)).ToList());
        }

        private class Printers : IPrinters
        {
            private readonly List<Printer> printers;
            public Printers(List<Printer> printers) { this.printers = printers; }
            public IEnumerator GetEnumerator() { return printers.GetEnumerator(); }
        }

        internal class Printer : IPrinter
        {
            public string Folder { get; private set; }
            public Printer(string folder) { Folder = folder; }
            public string Name { get { return Path.GetFileName(Folder); } }
            public bool IsConnected { get { return Directory.Exists(Folder); } }
        }

        private class LabelObject : ILabelObject
        {
            public string Kind;
            public RectangleF Bounds;
            public string Text = string.Empty;
            public Image Image;
        }

        private class TextObject : LabelObject, ITextObject { }
        private class AddressObject : LabelObject, IAddressObject { }
        private class ImageObject : LabelObject, IImageObject { }
        private class BarcodeObject : LabelObject, IBarcodeObject { }
        private class CircularTextObject : LabelObject, ICircularTextObject { }
        private class CounterObject : LabelObject, ICounterObject { }
        private class DateTimeObject : LabelObject, IDateTimeObject { }
        private class ShapeObject : LabelObject, IShapeObject { }

        private class Label : ILabel
        {
            private const float Dpi = 300f;
            private readonly List<KeyValuePair<string, LabelObject>> objects = new List<KeyValuePair<string, LabelObject>>();
            private readonly SizeF size;

            public Label(XDocument template)
            {
                foreach (var info in template.Descendants().Where(e => e.Name.LocalName == "ObjectInfo"))
                {
                    var element = info.Elements().FirstOrDefault(e => e.Name.LocalName.EndsWith("Object"));
                    var bounds = info.Elements().FirstOrDefault(e => e.Name.LocalName == "Bounds");
                    if (element == null || bounds == null)
                        continue;
                    var obj = Create(element.Name.LocalName);
                    obj.Kind = element.Name.LocalName;
                    obj.Bounds = new RectangleF(Twips(bounds, "X"), Twips(bounds, "Y"), Twips(bounds, "Width"), Twips(bounds, "Height"));
                    var strings = element.Descendants().Where(e => e.Name.LocalName == "String" || e.Name.LocalName == "Text").Select(e => e.Value);
                    obj.Text = string.Concat(strings);
                    var image = element.Elements().FirstOrDefault(e => e.Name.LocalName == "Image");
                    if (image != null && image.Value.Trim().Length > 0)
                        obj.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(image.Value.Trim())));
                    var name = element.Elements().FirstOrDefault(e => e.Name.LocalName == "Name")?.Value ?? string.Empty;
                    objects.Add(new KeyValuePair<string, LabelObject>(name, obj));
                }

                var shape = template.Descendants().FirstOrDefault(e => e.Parent?.Name.LocalName == "DrawCommands");
                size = shape != null
                    ? new SizeF(Twips(shape, "Width"), Twips(shape, "Height"))
                    : new SizeF(objects.Select(o => o.Value.Bounds.Right).DefaultIfEmpty(1440).Max(), objects.Select(o => o.Value.Bounds.Bottom).DefaultIfEmpty(720).Max());
            }

            private static float Twips(XElement element, string attribute)
            {
                return Convert.ToSingle(element.Attribute(attribute)?.Value ?? "0", System.Globalization.CultureInfo.InvariantCulture);
            }

            private static LabelObject Create(string kind)
            {
                switch (kind)
                {
                    case "TextObject": return new TextObject();
                    case "AddressObject": return new AddressObject();
                    case "ImageObject": return new ImageObject();
                    case "BarcodeObject": return new BarcodeObject();
                    case "CircularTextObject": return new CircularTextObject();
                    case "CounterObject": return new CounterObject();
                    case "DateTimeObject": return new DateTimeObject();
                    case "ShapeObject": return new ShapeObject();
                    default: return new LabelObject();
                }
            }

            private LabelObject Find(string objectName)
            {
                var found = objects.FirstOrDefault(o => o.Key == objectName).Value;
                if (found == null)
                    throw new ArgumentException(string.Format("Object '{0}' is not on the label.", objectName));
                return found;
            }

            public string[] ObjectNames { get { return objects.Select(o => o.Key).ToArray(); } }

            /// <summary>Sets an object's text; an empty text also clears an image object.</summary>
            public void SetObjectText(string objectName, string text)
            {
                var obj = Find(objectName);
                obj.Text = text ?? string.Empty;
                if (obj is IImageObject && obj.Text.Length == 0)
                    obj.Image = null;
            }

            public void SetImagePngData(string objectName, Stream pngData)
            {
                var obj = Find(objectName);
                if (pngData == null)
                {
                    obj.Image = null;
                    return;
                }
                pngData.Position = 0;
                obj.Image = Image.FromStream(pngData);
            }

            public ILabelObject GetObjectByName(string objectName)
            {
                return objects.FirstOrDefault(o => o.Key == objectName).Value;
            }

            public byte[] RenderAsPng(IPrinter printer, ILabelRenderParams renderParams)
            {
                Func<float, float> px = twips => twips * Dpi / 1440f;
                using (var bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(px(size.Width))), Math.Max(1, (int)Math.Ceiling(px(size.Height)))))
                {
                    bitmap.SetResolution(Dpi, Dpi);
                    using (var g = Graphics.FromImage(bitmap))
                    using (var format = new StringFormat())
                    {
                        g.Clear(Color.White);
                        if (renderParams != null && renderParams.FlowDirection == FlowDirection.RightToLeft)
                            format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                        foreach (var obj in objects.Select(o => o.Value))
                        {
                            var rect = new RectangleF(px(obj.Bounds.X), px(obj.Bounds.Y), px(obj.Bounds.Width), px(obj.Bounds.Height));
                            if (obj is IShapeObject)
                                g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
                            else if (obj.Image != null)
                                g.DrawImage(obj.Image, rect);
                            else if (obj is IBarcodeObject && obj.Text.Length > 0)
                            {
                                var writer = new BarcodeWriter { Format = BarcodeFormat.CODE_128, Options = { Width = Math.Max(1, (int)rect.Width), Height = Math.Max(1, (int)rect.Height), Margin = 0 } };
                                using (var code = writer.Write(obj.Text))
                                    g.DrawImage(code, rect);
                            }
                            else if (obj.Text.Length > 0)
                            {
                                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(1f, rect.Height * 0.5f), GraphicsUnit.Pixel))
                                    g.DrawString(obj.Text, font, Brushes.Black, rect, format);
                            }
                        }
                    }
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Save(stream, ImageFormat.Png);
                        return stream.ToArray();
                    }
                }
            }

            public void Print(string printerName, IPrintParams printParams)
            {
                var printer = GetPrinters().Cast<Printer>().FirstOrDefault(p => p.Name == printerName);
                if (printer == null || !printer.IsConnected)
                    throw new InvalidOperationException(string.Format("Printer '{0}' is not available.", printerName));

                var png = RenderAsPng(printer, new LabelRenderParams { FlowDirection = printParams.FlowDirection });
                var title = string.Concat((printParams.JobTitle ?? "Label").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                var stamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                for (int copy = 1; copy <= Math.Max(1, printParams.Copies); copy++)
                    File.WriteAllBytes(Path.Combine(printer.Folder, string.Format("{0}-{1}-{2}.png", title, stamp, copy)), png);
            }
        }
    }
}
