/*
 * Tests the label printing wrapper against a template it writes itself. Template makes a 2x1 inch
 * label holding one object of each kind in its own horizontal band. DarkPixels counts dark pixels
 * in one band of a 300 dpi render, so a test can see whether setting or clearing a value changed
 * what is drawn. Printing goes to a spool folder taken from an environment variable, where each
 * subfolder counts as a printer and each copy is a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using PrintingLabels;
using Xunit;

namespace Tests
{
    public class PrintingLabelTests
    {
        /// <summary>
        /// The position in this list sets each object's band, and each name must also parse as an
        /// ObjectType member.
        /// </summary>
        private static readonly string[] Kinds = { "Text", "Address", "Image", "Barcode", "CircularText", "Counter", "DateTime", "Shape" };

        /// <summary>A 2x1 inch label with one object of each kind, stacked 100 twips apart.</summary>
        private static string Template()
        {
            // Object i starts at Y=100+150i and is 120 twips high, which leaves 30 twips between
            // bands; Image, at index 2, spans 400 to 520.
            var objects = string.Concat(Kinds.Select((k, i) =>
                $"<ObjectInfo><{k}Object><Name>{k}1</Name><Text></Text></{k}Object><Bounds X=\"100\" Y=\"{100 + i * 150}\" Width=\"2000\" Height=\"120\" /></ObjectInfo>"));
            var file = Path.Combine(TestHelpers.NewTempFolder(), "test.label");
            // 2880x1440 twips is 2x1 inches at 1440 twips per inch, which renders as 600x300
            // pixels at 300 dpi.
            File.WriteAllText(file, "<DieCutLabel Version=\"8.0\" Units=\"twips\"><DrawCommands><RoundRectangle X=\"0\" Y=\"0\" Width=\"2880\" Height=\"1440\" /></DrawCommands>" + objects + "</DieCutLabel>");
            return file;
        }

        /// <summary>Dark pixels inside the object's band (300 dpi: 1 twip = 300/1440 px).</summary>
        private static int DarkPixels(Image image, int index)
        {
            var bitmap = (Bitmap)image;
            // Integer division truncates; for index 2 the band is rows 400*300/1440=83 up to
            // 520*300/1440=108, exclusive.
            int top = (100 + index * 150) * 300 / 1440, bottom = (220 + index * 150) * 300 / 1440, dark = 0;
            for (int y = top; y < bottom; y++)
                for (int x = 0; x < bitmap.Width; x++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f) dark++;
            return dark;
        }

        [Fact]
        public void Open_ListsObjectsAndMapsTheirTypes()
        {
            using (var label = new PrintingLabel { TemplateFileName = Template() })
            {
                // Names come back in file order, each kind followed by 1.
                Assert.Equal(Kinds.Select(k => k + "1"), label.ObjectNames);
                Assert.Equal(Kinds.Select(k => (ObjectType)Enum.Parse(typeof(ObjectType), k)), Kinds.Select(k => label.GetObjectType(k + "1")));
                // A blank or unknown name gives Unknown instead of throwing.
                Assert.Equal(ObjectType.Unknown, label.GetObjectType(" "));
                Assert.Equal(ObjectType.Unknown, label.GetObjectType("Missing"));
            }
            Assert.Throws<ArgumentException>(() => new PrintingLabel { TemplateFileName = " " }.Initialize());
        }

        [Fact]
        public void Values_ChangeTheRenderedLabelAndClearEmptiesThem()
        {
            using (var label = new PrintingLabel { TemplateFileName = Template() })
            {
                using (var blank = label.RenderToPngImage())
                {
                    Assert.Equal(new Size(600, 300), blank.Size);
                    // Empty Text draws nothing in its band.
                    Assert.Equal(0, DarkPixels(blank, 0));
                }

                // A solid black photo fills most of its band, so the Image band gets well over
                // 1000 dark pixels.
                var photo = new Bitmap(20, 20);
                using (var g = Graphics.FromImage(photo)) g.Clear(Color.Black);
                label.SetObjectValue("Text1", "Jane Doe");
                label.SetObjectValue("Barcode1", "12345");
                label.SetObjectValue("Image1", photo);
                // A name that isn't in the template is ignored, not an error.
                label.SetObjectValue("Missing", "skipped");
                using (var filled = label.RenderToPngImage())
                {
                    Assert.True(DarkPixels(filled, 0) > 0);
                    Assert.True(DarkPixels(filled, 2) > 1000);
                    Assert.True(DarkPixels(filled, 3) > 0);
                }

                label.ClearObjectValues();
                using (var cleared = label.RenderToPngImage())
                    Assert.Equal(0, DarkPixels(cleared, 0) + DarkPixels(cleared, 2) + DarkPixels(cleared, 3));
            }
        }

        [Fact]
        public void Print_WritesEachCopyToTheSpoolFolderOfAConnectedPrinter()
        {
            var spool = TestHelpers.NewTempFolder();
            var printer = Directory.CreateDirectory(Path.Combine(spool, "LabelWriter")).FullName;
            Environment.SetEnvironmentVariable("DYMO_SPOOL_FOLDER", spool);
            try
            {
                Assert.Equal(new[] { "LabelWriter" }, PrintingLabel.GetPrinterNames());
                using (var label = new PrintingLabel { TemplateFileName = Template() })
                {
                    // Three copies give three PNG files in that printer's folder.
                    label.PrintParams.Copies = 3;
                    label.Print("LabelWriter");
                    Assert.Equal(3, Directory.GetFiles(printer, "*.png").Length);

                    // Zero copies still prints one, making four files in all.
                    label.PrintParams.Copies = 0;
                    label.Print("LabelWriter");
                    Assert.Equal(4, Directory.GetFiles(printer, "*.png").Length);

                    Assert.Throws<ArgumentException>(() => label.Print(" "));
                    Assert.Equal("Printer is not connected.", Assert.Throws<Exception>(() => label.Print("Elsewhere")).Message);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("DYMO_SPOOL_FOLDER", null);
            }
        }

        [Fact]
        public void TemplateChangeDropsTheLabelAndDisposeReleasesImageStreams()
        {
            var label = new PrintingLabel { TemplateFileName = Template() };
            label.SetObjectValue("Text1", "kept");
            // Setting the same file name again keeps the loaded label; a new name unloads it.
            label.TemplateFileName = label.TemplateFileName;
            Assert.True(label.IsInitialized);
            label.TemplateFileName = Template();
            Assert.False(label.IsInitialized);

            // An image value is kept as a stream in the private disposable list, which Dispose
            // must close.
            label.SetObjectValue("Image1", new Bitmap(4, 4));
            var streams = (List<IDisposable>)typeof(PrintingLabel).GetField("disposableList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(label);
            var stream = (Stream)streams.Single();
            label.Dispose();
            Assert.False(stream.CanRead);
            Assert.False(label.IsInitialized);
            // A using block around an explicit Dispose disposes twice.
            label.Dispose();
        }
    }
}
