// Stand-in for Microsoft.Ink (Windows Tablet PC ink), which no registry serves. The overlay turns
// mouse strokes on its attached control into ink while enabled, draws them, and raises Stroke
// after each; the Renderer draws a stroke on a Graphics. Points are kept in ink space (HIMETRIC,
// 0.01 mm) as the real library does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Ink
{
    public enum PenTip { Ball, Rectangle }

    public enum RasterOperation { CopyPen, Black }

    public enum PersistenceFormat { InkSerializedFormat }

    public enum CompressionMode { Default }

    public class DrawingAttributes
    {
        public Color Color { get; set; }
        public bool AntiAliased { get; set; }
        public bool FitToCurve { get; set; }
        public PenTip PenTip { get; set; }
        public float Width { get; set; } = 53;
        public RasterOperation RasterOperation { get; set; }

        public DrawingAttributes() : this(Color.Black) { }

        public DrawingAttributes(Color color) { Color = color; }
    }

    public class Stroke
    {
        internal readonly List<Point> Points = new List<Point>();
    }

    public class Strokes : IEnumerable
    {
        internal readonly List<Stroke> List = new List<Stroke>();

        public int Count { get { return List.Count; } }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }

    public class Ink
    {
        public Strokes Strokes { get; } = new Strokes();

        public void DeleteStrokes(Strokes strokes)
        {
            foreach (var stroke in strokes.List.ToList())
                Strokes.List.Remove(stroke);
        }

        /// <summary>Writes the strokes as counts and ink-space points.</summary>
        public byte[] Save(PersistenceFormat format, CompressionMode compression)
        {
            // Both arguments are ignored: the bytes are a stroke count followed by each stroke's
            // point count and X, Y pairs, not the Ink Serialized Format that Microsoft.Ink's Save
            // writes.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Strokes.Count);
                foreach (var stroke in Strokes.List)
                {
                    writer.Write(stroke.Points.Count);
                    foreach (var p in stroke.Points) { writer.Write(p.X); writer.Write(p.Y); }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }

    public class InkCollectorStrokeEventArgs : EventArgs
    {
        public Stroke Stroke { get; private set; }

        public InkCollectorStrokeEventArgs(Stroke stroke) { Stroke = stroke; }
    }

    public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);

    public class Renderer
    {
        internal static Point ToPixels(Graphics g, Point inkSpace)
        {
            return new Point((int)Math.Round(inkSpace.X * g.DpiX / 2540f), (int)Math.Round(inkSpace.Y * g.DpiY / 2540f));
        }

        internal static Point ToInkSpace(Graphics g, Point pixels)
        {
            return new Point((int)Math.Round(pixels.X * 2540f / g.DpiX), (int)Math.Round(pixels.Y * 2540f / g.DpiY));
        }

        public void Draw(Graphics g, Stroke stroke, DrawingAttributes attributes)
        {
            var color = attributes.RasterOperation == RasterOperation.Black ? Color.Black : attributes.Color;
            var width = Math.Max(1f, attributes.Width * g.DpiX / 2540f);
            var points = stroke.Points.Select(p => ToPixels(g, p)).ToArray();
            var smoothing = g.SmoothingMode;
            g.SmoothingMode = attributes.AntiAliased ? SmoothingMode.AntiAlias : SmoothingMode.None;
            using (var pen = new Pen(color, width) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                if (points.Length == 1)
                    g.FillEllipse(pen.Brush, points[0].X - width / 2, points[0].Y - width / 2, width, width);
                else if (points.Length > 1 && attributes.FitToCurve)
                    g.DrawCurve(pen, points);
                else if (points.Length > 1)
                    g.DrawLines(pen, points);
            }
            g.SmoothingMode = smoothing;
        }
    }

    public class InkOverlay : IDisposable
    {
        private Control attachedControl;
        private Stroke current;
        private readonly Renderer renderer = new Renderer();

        public event InkCollectorStrokeEventHandler Stroke;

        public Ink Ink { get; } = new Ink();
        public DrawingAttributes DefaultDrawingAttributes { get; } = new DrawingAttributes();
        public bool Enabled { get; set; }

        public Control AttachedControl
        {
            get { return attachedControl; }
            set
            {
                if (attachedControl != null)
                {
                    attachedControl.MouseDown -= OnMouseDown;
                    attachedControl.MouseMove -= OnMouseMove;
                    attachedControl.MouseUp -= OnMouseUp;
                    attachedControl.Paint -= OnPaint;
                }
                attachedControl = value;
                if (attachedControl != null)
                {
                    attachedControl.MouseDown += OnMouseDown;
                    attachedControl.MouseMove += OnMouseMove;
                    attachedControl.MouseUp += OnMouseUp;
                    attachedControl.Paint += OnPaint;
                }
            }
        }

        private void AddPoint(Point pixels)
        {
            using (var g = attachedControl.CreateGraphics())
            {
                current.Points.Add(Renderer.ToInkSpace(g, pixels));
                renderer.Draw(g, current, DefaultDrawingAttributes);
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (!Enabled || e.Button != MouseButtons.Left) return;
            current = new Stroke();
            AddPoint(e.Location);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Enabled && current != null) AddPoint(e.Location);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (current == null) return;
            var stroke = current;
            current = null;
            if (!Enabled) return;
            Ink.Strokes.List.Add(stroke);
            Stroke?.Invoke(this, new InkCollectorStrokeEventArgs(stroke));
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            foreach (var stroke in Ink.Strokes.List)
                renderer.Draw(e.Graphics, stroke, DefaultDrawingAttributes);
        }

        public void Dispose()
        {
            Enabled = false;
            AttachedControl = null;
        }
    }
}
