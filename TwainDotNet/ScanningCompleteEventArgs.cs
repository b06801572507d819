/*
 * Scan results passed to handlers: images, an exception and two barcode strings; Dispose releases
 * each image and nulls every field.
 */
namespace TwainDotNet
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using System.Drawing;

    public class ScanningCompleteEventArgs : EventArgs, IDisposable
    {
        public List<Image> Images { get; private set; }

        public Exception Exception { get; set; }

        public String Barcode1D { get; set; }

        public String Barcode2D { get; set; }

        public ScanningCompleteEventArgs(String barcode1D = "", String barcode2D = "", List<Image> images = null, Exception exception = null)
        {
            // References from the caller's list go into this new list, so null or empty input
            // leaves Images empty, not null.
            Images = new List<Image>();
            Barcode1D = barcode1D;
            Barcode2D = barcode2D;
            Exception = exception;
            if (images != null && images.Count > 0)
            {
                Images.AddRange(images);
            }
        }

        public void Dispose()
        {
            Exception = null;
            Barcode2D = null;
            Barcode1D = null;

            if (Images != null)
            {
                foreach (var image in Images)
                {
                    // A failing image Dispose is only traced, so later images still get disposed.
                    try
                    {
                        image?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                    }
                }

                Images.Clear();
                // After Dispose Images is null, and a second call skips the loop.
                Images = null;
            }
        }
    }
}
