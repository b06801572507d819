/*
 * Tests TwainDotNet's event-argument types. The scanning test builds three bitmaps, the middle one
 * throwing on Dispose. It checks that the args keep their own list, since clearing the caller's
 * list leaves the count at three. It also checks that Dispose nulls the fields and still frees the
 * image after the failing one, and that a second Dispose does not throw. The assembly attribute
 * turns off parallel test runs across the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using TwainDotNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class TwainDotNetTests
    {
        /// <summary>A stream that fails the first time it is disposed.</summary>
        private class FailingStream : MemoryStream
        {
            private bool failed;
            protected override void Dispose(bool disposing)
            {
                // Only the first call throws, so any later dispose of the same stream completes
                // normally.
                if (!failed) { failed = true; throw new IOException("dispose failed"); }
                base.Dispose(disposing);
            }
        }

        /// <summary>Mono's Image disposes the stream it holds, so this image throws on Dispose.</summary>
        private static Image ImageThatThrowsOnDispose()
        {
            var image = new Bitmap(2, 2);
            // Swaps a failing stream into Image's private stream field, which Image disposes along
            // with itself.
            typeof(Image).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(image, new FailingStream());
            // Keeps the finalizer from disposing this image again later.
            GC.SuppressFinalize(image);
            return image;
        }

        [Fact]
        public void ScanningCompleteEventArgs_KeepsACopyAndDisposeFreesEveryImage()
        {
            var first = new Bitmap(2, 2);
            var second = new Bitmap(2, 2);
            var images = new List<Image> { first, ImageThatThrowsOnDispose(), second };

            var e = new ScanningCompleteEventArgs("1D", "2D", images);
            images.Clear();

            Assert.Equal(3, e.Images.Count);
            Assert.Equal("1D", e.Barcode1D);
            Assert.Equal("2D", e.Barcode2D);

            e.Dispose();
            Assert.Null(e.Images);
            Assert.Null(e.Barcode1D);
            Assert.Null(e.Barcode2D);
            // A disposed Bitmap throws ArgumentException from GetPixel, so these two checks show
            // the images on both sides of the failing one were freed.
            Assert.Throws<ArgumentException>(() => first.GetPixel(0, 0));
            Assert.Throws<ArgumentException>(() => second.GetPixel(0, 0));

            // A repeat Dispose, with Images already null, must not throw.
            e.Dispose();
        }

        [Fact]
        public void ScanningCompleteEventArgs_WithoutImagesHasAnEmptyList()
        {
            Assert.Empty(new ScanningCompleteEventArgs().Images);
        }

        [Fact]
        public void ErrorEventArgs_CarriesItsException()
        {
            var ex = new InvalidOperationException("jam");
            Assert.Same(ex, new TwainDotNet.ErrorEventArgs(ex).Error);
            Assert.Null(new TwainDotNet.ErrorEventArgs().Error);
        }
    }
}
