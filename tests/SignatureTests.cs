/*
 * Exercises the InkSignature control from outside, reading its private fields by reflection
 * through TestHelpers.Get and hosting it in a shown Form so the control is created and loaded.
 * Sign fakes a pen stroke by invoking Control's protected mouse handlers on the signature panel.
 * The first test walks sign, accept and clear, checking button states, the JPEG returned after
 * accepting and the reset event. The second test restores a stored JPEG with SetSignature, both on
 * a loaded pad and on a pad that has not yet been shown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SignaturePlus;
using Xunit;
using static Tests.TestHelpers;

namespace Tests
{
    public class SignatureTests
    {
        /// <summary>
        /// Finds the non-public instance handler by name and invokes it with a left-button event of
        /// one click and zero wheel delta, so the control reacts as if Windows had sent the input.
        /// </summary>
        private static void Mouse(Control control, string method, int x, int y) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });

        /// <summary>Drags the mouse across the pad from (40,40) to (280,110).</summary>
        private static void Sign(InkSignature pad)
        {
            var panel = Get<Panel>(pad, "pnlSignature");
            Mouse(panel, "OnMouseDown", 40, 40);
            // Twelve moves of 20 px right and 6 px down, so the last move at i = 12 lands on (40 +
            // 240, 40 + 72) = (280, 112), where the button is released.
            for (int i = 1; i <= 12; i++)
                Mouse(panel, "OnMouseMove", 40 + i * 20, 40 + i * 6);
            Mouse(panel, "OnMouseUp", 280, 112);
        }

        /// <summary>
        /// Decodes the JPEG and counts pixels with brightness under 0.3; the pixel at (5,5) is
        /// handed back through corner so the caller can check that the background stayed light.
        /// </summary>
        private static int DarkPixels(byte[] jpeg, out Color corner)
        {
            using (var image = new Bitmap(new MemoryStream(jpeg)))
            {
                corner = image.GetPixel(5, 5);
                int dark = 0;
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (image.GetPixel(x, y).GetBrightness() < 0.3f) dark++;
                return dark;
            }
        }

        private static Form Host(InkSignature pad)
        {
            // Disposing the returned form in the caller's using block also disposes the pad,
            // because it is a child control.
            var form = new Form { ClientSize = new Size(327, 180) };
            form.Controls.Add(pad);
            form.Show();
            return form;
        }

        [Fact]
        public void Signing_AcceptingAndResetting()
        {
            var pad = new InkSignature();
            var resets = 0;
            // Counts ResetSignature raises; the clear step expects exactly one.
            pad.ResetSignature += (s, e) => resets++;
            using (Host(pad))
            {
                Assert.False(Get<Button>(pad, "btnAccept").Enabled);
                Assert.False(Get<Button>(pad, "btnClear").Enabled);

                Sign(pad);
                Assert.True(Get<Button>(pad, "btnAccept").Enabled);
                Assert.True(Get<Button>(pad, "btnClear").Enabled);
                // Drawing alone produces no image; only Accept does.
                Assert.Null(pad.SignatureImage());

                Get<Button>(pad, "btnAccept").PerformClick();
                Assert.True(pad.SignatureComplete);
                Assert.False(Get<Button>(pad, "btnAccept").Visible);
                Assert.False(Get<Microsoft.Ink.InkOverlay>(pad, "signatureInkOverlay").Enabled);
                var jpeg = pad.SignatureImage();
                // FF D8 is the JPEG start-of-image marker.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
                // More than 100 dark pixels shows the stroke was rendered, and a bright corner
                // shows the background was not darkened.
                Assert.True(DarkPixels(jpeg, out var corner) > 100);
                Assert.True(corner.GetBrightness() > 0.9f);

                Get<Button>(pad, "btnClear").PerformClick();
                Assert.Equal(1, resets);
                Assert.False(pad.SignatureComplete);
                Assert.True(Get<Button>(pad, "btnAccept").Visible);
                Assert.False(Get<Button>(pad, "btnAccept").Enabled);
                Assert.Null(pad.SignatureImage());
                Assert.True(Get<Microsoft.Ink.InkOverlay>(pad, "signatureInkOverlay").Enabled);
            }
        }

        [Fact]
        public void SetSignature_ShowsTheStoredImageUntilReset()
        {
            // A blank 100x50 white JPEG stands in for a previously saved signature.
            byte[] stored;
            using (var image = new Bitmap(100, 50))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(image)) g.Clear(Color.White);
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                stored = stream.ToArray();
            }

            var pad = new InkSignature();
            using (Host(pad))
            {
                var container = Get<Panel>(pad, "pnlContainer");
                pad.SetSignature(stored);
                // The pad hands back the same array instance it was given.
                Assert.Same(stored, pad.SignatureImage());
                Assert.NotNull(container.BackgroundImage);
                // A stored signature is shown as the container's background with the drawing panel
                // taken out.
                Assert.DoesNotContain(Get<Panel>(pad, "pnlSignature"), container.Controls.Cast<Control>());
                Assert.True(Get<Button>(pad, "btnClear").Enabled);
                Assert.False(Get<Button>(pad, "btnAccept").Visible);

                Get<Button>(pad, "btnClear").PerformClick();
                Assert.Null(container.BackgroundImage);
                // Clearing puts the drawing panel back and drops the background.
                Assert.Contains(Get<Panel>(pad, "pnlSignature"), container.Controls.Cast<Control>());
                Assert.Null(pad.SignatureImage());
            }

            // Restored before the control's Load made its ink overlay: shown read-only once loaded.
            var early = new InkSignature();
            // SetSignature is called before Host shows the pad, so the checks below confirm the
            // stored state survives loading.
            early.SetSignature(stored);
            using (Host(early))
            {
                Assert.Same(stored, early.SignatureImage());
                Assert.False(Get<Microsoft.Ink.InkOverlay>(early, "signatureInkOverlay").Enabled);
                Assert.True(Get<Button>(early, "btnClear").Enabled);
                Assert.False(Get<Button>(early, "btnAccept").Visible);
            }
        }
    }
}
