/*
 * A WinForms user control that captures a handwritten signature with a Microsoft.Ink InkOverlay
 * attached to a drawing panel and produces it as JPEG bytes. Load creates the overlay and enables
 * it unless the control is in design mode or already complete, and the first stroke enables the
 * buttons through ValidateData. Accept marks the signature complete, renders the strokes through
 * SignatureImage and feeds the bytes to SetSignature, which swaps the drawing panel for a zoomed
 * background image. Reset deletes the strokes, restores the panel and raises ResetSignature. The
 * signatureReadOnly and signatureBytes fields are shared state, and cached bytes survive
 * ValidateData only while the signature is complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using Microsoft.Ink;

namespace SignaturePlus
{
    public class InkSignature : System.Windows.Forms.UserControl
    {
        private InkOverlay signatureInkOverlay;
        /// <summary>
        /// Backs SignatureComplete; while true the overlay is disabled and Accept is hidden.
        /// </summary>
        private bool signatureReadOnly;
        /// <summary>
        /// Cached JPEG of the signature; null means nothing has been rendered yet or the cache was
        /// cleared by ValidateData.
        /// </summary>
        private byte[] signatureBytes;
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Panel pnlSignature;
        internal System.Windows.Forms.Label lblDesignMode;
        internal System.Windows.Forms.Button btnClear;
        internal System.Windows.Forms.Button btnAccept;
        private System.Windows.Forms.Panel pnlContainer;
        private System.Windows.Forms.Panel pnlBottom;

        /// <summary>
        /// Raised at the end of btnClear_Click, after the strokes are gone and the drawing panel is
        /// back.
        /// </summary>
        public event EventHandler ResetSignature;

        private void OnResetSignature()
        {
            if (ResetSignature != null)
            {
                this.ResetSignature(this, EventArgs.Empty);
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SignatureComplete
        {
            get
            {
                return this.signatureReadOnly;
            }
            set
            {
                // Assigning the current value changes nothing, so button visibility and overlay
                // state are touched only on a real change.
                if (value == this.signatureReadOnly)
                {
                    return;
                }
                this.btnAccept.Visible = !value;

                // Before Load the overlay is still null; the flag is still stored, and Load reads
                // it to decide whether to enable ink.
                if (this.signatureInkOverlay != null)
                {
                    this.signatureInkOverlay.Enabled = !value;
                }
                this.signatureReadOnly = value;
            }
        }

        /// <summary>
        /// Stays true until Load determines the real mode.
        /// </summary>
        private bool inDesignMode = true;

        public InkSignature()
        {
            this.InitializeComponent();

            DoubleBuffered = true;
            this.SetStyle(ControlStyles.ContainerControl |
                           ControlStyles.UserPaint |
                           ControlStyles.ResizeRedraw |
                           ControlStyles.SupportsTransparentBackColor |
                           ControlStyles.AllPaintingInWmPaint |
                           ControlStyles.OptimizedDoubleBuffer,
               true);
        }

        private void signatureInkOverlay_Stroke(object sender, InkCollectorStrokeEventArgs e)
        {
            // Only the first stroke updates the buttons; with two or more strokes the buttons are
            // already enabled, so the handler returns at once.
            if (signatureInkOverlay.Ink.Strokes.Count > 1)
            {
                return;
            }

            btnClear.Enabled = true;
            this.ValidateData();
        }

        private void btnAccept_Click(object sender, System.EventArgs e)
        {
            SignatureComplete = true;

            signatureInkOverlay.Ink.Save(Microsoft.Ink.PersistenceFormat.InkSerializedFormat, Microsoft.Ink.CompressionMode.Default);
            // SignatureComplete must be set first because SignatureImage renders only for a
            // complete signature; otherwise it returns null and SetSignature would throw on
            // data.Length.
            this.SetSignature(SignatureImage());
        }

        private void InkSignature_Load(object sender, System.EventArgs e)
        {
            // With no site on the parent form the control counts as running; otherwise the
            // control's own site decides.
            if (this.FindForm().Site == null)
            {
                this.inDesignMode = false;
            }
            else
            {
                this.inDesignMode = this.Site.DesignMode;
            }
            this.lblDesignMode.Visible = this.inDesignMode;

            // The overlay is built only once, so a repeated Load keeps the existing overlay and
            // its strokes.
            if (this.signatureInkOverlay == null)
            {
                this.CreateNewInkOverlay();
                this.SetDefaultDrawingAttributes(Color.Blue);
            }

            if (!this.inDesignMode && !this.SignatureComplete)
            {
                this.signatureInkOverlay.Enabled = true;
            }
            else
            {
                this.signatureInkOverlay.Enabled = false;
            }
            this.ValidateData();

        }

        private void btnClear_Click(object sender, System.EventArgs e)
        {
            // Clearing the flag first re-enables the overlay, shows Accept and lets ValidateData
            // drop the cached bytes.
            this.SignatureComplete = false;

            // Remove existing strokes and reset signature panel background
            this.signatureInkOverlay.Ink.DeleteStrokes(this.signatureInkOverlay.Ink.Strokes);
            this.SetDefaultDrawingAttributes(Color.Blue);

            this.pnlSignature.Invalidate();

            // SetSignature removes the drawing panel, leaving the container empty; this puts it
            // back and drops the stored image so new ink is visible.
            if (this.pnlContainer.Controls.Count == 0)
            {
                this.pnlContainer.Controls.Add(pnlSignature);
                this.pnlContainer.BackgroundImage = null;
            }

            this.ValidateData();
            this.OnResetSignature();
        }

        private void ValidateData()
        {
            // Cached bytes are kept only for a completed signature, so any change to an incomplete
            // one forces SignatureImage to render again.
            if (!this.signatureReadOnly)
            {
                this.signatureBytes = null;
            }
            // Reset stays enabled for a completed signature even with no strokes, so a stored
            // image loaded through SetSignature can still be cleared. Before Load has made the
            // overlay there are no strokes.
            this.btnClear.Enabled = (this.signatureInkOverlay?.Ink.Strokes.Count > 0) || this.signatureReadOnly;
            // With no overlay the null-conditional yields null, and null > 0 is false, so Accept
            // stays disabled.
            this.btnAccept.Enabled = (this.signatureInkOverlay?.Ink.Strokes.Count > 0);
            this.btnAccept.Visible = !this.signatureReadOnly;
        }

        /// <summary>
        /// Called after CreateNewInkOverlay, so its FitToCurve = false overrides the true set there
        /// for ink drawn on screen.
        /// </summary>
        private void SetDefaultDrawingAttributes(Color color)
        {
            // set a default signature Ink drawing attributes
            this.signatureInkOverlay.DefaultDrawingAttributes.Color = color;
            this.signatureInkOverlay.DefaultDrawingAttributes.AntiAliased = true;
            this.signatureInkOverlay.DefaultDrawingAttributes.FitToCurve = false;
            this.signatureInkOverlay.DefaultDrawingAttributes.PenTip = Microsoft.Ink.PenTip.Ball;
            // Width is in Ink ink-space units, not pixels.
            this.signatureInkOverlay.DefaultDrawingAttributes.Width = 20;
        }

        private void CreateNewInkOverlay()
        {
            // The old overlay is disabled and detached from the panel before disposal, so the
            // panel no longer receives ink from it.
            if (this.signatureInkOverlay != null)
            {
                //Dispose InkOverlay
                this.signatureInkOverlay.Enabled = false;
                this.signatureInkOverlay.Ink.DeleteStrokes(this.signatureInkOverlay.Ink.Strokes);
                this.signatureInkOverlay.AttachedControl = null;
                this.signatureInkOverlay.Dispose();
                this.signatureInkOverlay = null;
            }

            // Setup our new ink overlay object
            this.signatureInkOverlay = new InkOverlay();

            // Stroke events drive the button state through signatureInkOverlay_Stroke.
            this.signatureInkOverlay.Stroke += new Microsoft.Ink.InkCollectorStrokeEventHandler(this.signatureInkOverlay_Stroke);

            // attach the InkOverlay to the signature panel - this must be done once
            // the InkOverlay.Enabled property must be set to true to generate
            // ink on the panel
            this.signatureInkOverlay.AttachedControl = this.pnlSignature;

            this.signatureInkOverlay.DefaultDrawingAttributes.AntiAliased = true;
            this.signatureInkOverlay.DefaultDrawingAttributes.FitToCurve = true;

        }

        /// <summary>
        /// Creates and disposes one unattached InkOverlay; any exception from the Ink runtime
        /// reaches the caller.
        /// </summary>
        public static void TestInkOverlay()
        {
            InkOverlay inkOverlay = new InkOverlay();
            inkOverlay.Dispose();
        }

        /// <summary>
        /// Returns the cached bytes if present; otherwise it renders only when SignatureComplete is
        /// true, and an incomplete signature yields null.
        /// </summary>
        public byte[] SignatureImage()
        {
            if (this.signatureBytes == null)
            {
                Graphics pnlGraphics = null;
                Bitmap signatureInkBitmap = null;

                try
                {
                    Point point = new Point(1, 1);
                    signatureInkBitmap = new Bitmap(this.pnlSignature.Width, this.pnlSignature.Height, PixelFormat.Format32bppPArgb);
                    pnlGraphics = Graphics.FromImage(signatureInkBitmap);
                    // The fill rectangle is inset by one pixel on each side; for a 327x154 panel
                    // it is (1, 1, 325, 152).
                    Rectangle rect = new Rectangle(point.X, point.Y,
                        this.pnlSignature.Width - 2, this.pnlSignature.Height - 2);

                    Renderer inkRenderer = new Renderer();

                    // create a background graphics surface on the bitmap
                    pnlGraphics.FillRectangle(Brushes.White, rect);

                    // Turn on some quality properties for rendering
                    if (this.SignatureComplete)
                    {
                        pnlGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                        pnlGraphics.CompositingMode = CompositingMode.SourceOver;
                        pnlGraphics.CompositingQuality = CompositingQuality.HighQuality;
                        pnlGraphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                        // Strokes are redrawn in black here, whatever colour was used while
                        // signing.
                        DrawingAttributes drawAtt = new DrawingAttributes(Color.Black);
                        drawAtt.AntiAliased = true;
                        drawAtt.FitToCurve = true;
                        drawAtt.RasterOperation = Microsoft.Ink.RasterOperation.Black;


                        // draw each stroke directly to this bitmap surface
                        foreach (Stroke stroke in this.signatureInkOverlay.Ink.Strokes)
                        {
                            inkRenderer.Draw(pnlGraphics, stroke, drawAtt);
                        }

                        // Convert image to byte array to get signature
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Saving as JPEG drops the bitmap's alpha channel; the resulting array
                            // becomes the cache returned on later calls.
                            signatureInkBitmap.Save(ms, ImageFormat.Jpeg);
                            this.signatureBytes = ms.ToArray();
                        }
                    }
                }
                finally
                {
                    // The finally block releases the Graphics and Bitmap even when rendering or
                    // saving throws.
                    if (pnlGraphics != null)
                    {
                        pnlGraphics.Dispose();
                    }
                    signatureInkBitmap?.Dispose();
                }
            }
            return signatureBytes;
        }

        /// <summary>
        /// data must not be null; Image.FromStream throws on bytes that are not a readable image,
        /// and in that case no state changes.
        /// </summary>
        public void SetSignature(byte[] data)
        {
            Image signatureImage = null;

            using (MemoryStream ms = new MemoryStream(data, 0, data.Length))
            {
                ms.Position = 0;
                // GDI+ may read an image's stream for as long as the image lives, so the
                // background is a copy that holds its own pixels once the stream is closed.
                using (Image streamImage = Image.FromStream(ms, true))
                {
                    signatureImage = new Bitmap(streamImage);
                }
            }

            if (signatureImage != null)
            {
                // The caller's array itself is stored as the cache, without a copy.
                this.signatureBytes = data;
                // Setting the flag before ValidateData keeps the bytes just stored, because
                // ValidateData clears them only when the signature is incomplete.
                this.SignatureComplete = true;

                this.pnlContainer.BackgroundImage = signatureImage;
                this.pnlContainer.BackgroundImageLayout = ImageLayout.Zoom;
                // Removing the drawing panel reveals the background image; btnClear_Click adds the
                // panel back when the container has no controls.
                this.pnlContainer.Controls.Remove(pnlSignature);
                this.ValidateData();
            }

        }

        /// <summary>
        /// Both buttons receive the same font and colours.
        /// </summary>
        public void SetButtonStyle(Font font, Color backColor, Color foreColor)
        {
            this.btnAccept.BackColor = backColor;
            this.btnAccept.ForeColor = foreColor;
            this.btnAccept.Font = font;

            this.btnClear.BackColor = backColor;
            this.btnClear.ForeColor = foreColor;
            this.btnClear.Font = font;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The overlay is not in components, so it is disposed here and the field set to null.
            if (disposing && this.signatureInkOverlay != null)
            {
                this.signatureInkOverlay.Dispose();
                this.signatureInkOverlay = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlSignature = new System.Windows.Forms.Panel();
            this.lblDesignMode = new System.Windows.Forms.Label();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnAccept = new System.Windows.Forms.Button();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlSignature.SuspendLayout();
            this.pnlContainer.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSignature
            // 
            this.pnlSignature.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlSignature.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlSignature.Controls.Add(this.lblDesignMode);
            this.pnlSignature.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSignature.Location = new System.Drawing.Point(0, 0);
            this.pnlSignature.Name = "pnlSignature";
            this.pnlSignature.Size = new System.Drawing.Size(327, 154);
            this.pnlSignature.TabIndex = 4;
            // 
            // lblDesignMode
            // 
            this.lblDesignMode.AutoSize = true;
            this.lblDesignMode.Location = new System.Drawing.Point(3, 3);
            this.lblDesignMode.Name = "lblDesignMode";
            this.lblDesignMode.Size = new System.Drawing.Size(79, 13);
            this.lblDesignMode.TabIndex = 0;
            this.lblDesignMode.Text = "In DesignMode";
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClear.Enabled = false;
            this.btnClear.Location = new System.Drawing.Point(272, 2);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(48, 22);
            this.btnClear.TabIndex = 1;
            this.btnClear.Text = "Reset";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnAccept
            // 
            this.btnAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAccept.Enabled = false;
            this.btnAccept.Location = new System.Drawing.Point(215, 2);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(51, 22);
            this.btnAccept.TabIndex = 7;
            this.btnAccept.Text = "Accept";
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Controls.Add(this.pnlSignature);
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 0);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(327, 154);
            this.pnlContainer.TabIndex = 8;
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnAccept);
            this.pnlBottom.Controls.Add(this.btnClear);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 154);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(327, 26);
            this.pnlBottom.TabIndex = 9;
            // 
            // InkSignature
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.pnlBottom);
            this.Name = "InkSignature";
            this.Size = new System.Drawing.Size(327, 180);
            this.Load += new System.EventHandler(this.InkSignature_Load);
            this.pnlSignature.ResumeLayout(false);
            this.pnlSignature.PerformLayout();
            this.pnlContainer.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
