// Stand-in for the TwainDotNet library's Twain class, which drives the TWAIN driver manager and a
// scanner device. Here a source is a folder under the sources folder (the TWAIN_SOURCES_FOLDER
// environment variable, else "TwainSources" beside the program), and a card in the feeder is an
// image file in the selected source's folder. Scanning takes the oldest image, reads its 1D and
// PDF417 barcodes with ZXing.Net, and removes the card from the feeder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using TwainDotNet.WinFroms;
using ZXing;

namespace TwainDotNet
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public MessageEventArgs(string message)
        {
            Message = message;
        }
    }

    public class ResolutionSettings
    {
        public ColourSetting ColourSetting { get; set; }
        public int Dpi { get; set; }
    }

    public class ScanSettings
    {
        public ResolutionSettings Resolution { get; set; }
        public bool ShowTwainUI { get; set; }
    }

    public class Twain : IDisposable
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };

        public event EventHandler<ErrorEventArgs> ErrorOccurred;
        public event EventHandler<MessageEventArgs> MessageLogged;
        public event EventHandler<ScanningCompleteEventArgs> ScanningComplete;

        public bool IsDisposed { get; private set; }
        public string CurrentSourceName { get; private set; }

        public Twain(WinFormsWindowMessageHook messageHook)
        {
            if (messageHook == null)
                throw new ArgumentNullException(nameof(messageHook));
        }

        private static string SourcesFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("TWAIN_SOURCES_FOLDER");
                return string.IsNullOrWhiteSpace(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwainSources") : folder;
            }
        }

        public IEnumerable<string> SourceNames
        {
            get
            {
                if (!Directory.Exists(SourcesFolder))
                    return new string[0];
                return Directory.GetDirectories(SourcesFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
        }

        public void SelectSource(string sourceName)
        {
            if (!SourceNames.Contains(sourceName))
                throw new ArgumentException(string.Format("Source '{0}' was not found.", sourceName));
            CurrentSourceName = sourceName;
            MessageLogged?.Invoke(this, new MessageEventArgs("Source selected: " + sourceName));
        }

        /// <summary>
        /// True while the selected source holds a card; a missing source raises ErrorOccurred.
        /// </summary>
        public bool IsFeederLoaded()
        {
            try
            {
                return NextCard() != null;
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex));
                return false;
            }
        }

        private string NextCard()
        {
            if (string.IsNullOrEmpty(CurrentSourceName))
                throw new InvalidOperationException("No source is selected.");
            var folder = Path.Combine(SourcesFolder, CurrentSourceName);
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(string.Format("Source '{0}' is not connected.", CurrentSourceName));
            return new DirectoryInfo(folder).GetFiles()
                .Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name, StringComparer.Ordinal)
                .Select(f => f.FullName).FirstOrDefault();
        }

        public void StartScanning(ScanSettings settings)
        {
            try
            {
                var card = NextCard();
                if (card == null)
                    throw new InvalidOperationException("The feeder is empty.");

                Bitmap image;
                using (var loaded = new Bitmap(card))
                    image = new Bitmap(loaded);
                File.Delete(card);
                // Only Dpi is applied. ShowTwainUI and ColourSetting are ignored, so no source
                // dialog opens as it would with the library, and the image keeps the file's
                // colours.
                if (settings?.Resolution != null && settings.Resolution.Dpi > 0)
                    image.SetResolution(settings.Resolution.Dpi, settings.Resolution.Dpi);

                var barcode1D = Decode(image, new List<BarcodeFormat> { BarcodeFormat.All_1D });
                var barcode2D = Decode(image, new List<BarcodeFormat> { BarcodeFormat.PDF_417 });
                MessageLogged?.Invoke(this, new MessageEventArgs("Scanned " + Path.GetFileName(card)));
                ScanningComplete?.Invoke(this, new ScanningCompleteEventArgs(barcode1D, barcode2D, new List<Image> { image }));
            }
            catch (Exception ex)
            {
                ErrorOccurred?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        private static string Decode(Bitmap image, List<BarcodeFormat> formats)
        {
            var reader = new BarcodeReader { AutoRotate = true };
            reader.Options.PossibleFormats = formats;
            reader.Options.TryHarder = true;
            return reader.Decode(image)?.Text ?? string.Empty;
        }

        public void Dispose()
        {
            // Only sets the flag: nothing is closed, unlike the library, which releases the source
            // and the driver manager, and later calls still work.
            IsDisposed = true;
        }
    }
}

namespace TwainDotNet.WinFroms
{
    /// <summary>Stand-in for the hook that hands a form's window messages to TWAIN.</summary>
    public class WinFormsWindowMessageHook
    {
        private readonly System.Windows.Forms.Form form;

        public WinFormsWindowMessageHook(System.Windows.Forms.Form form)
        {
            // The form is only stored. The library's hook filters the form's window messages for
            // TWAIN, and none are hooked here.
            this.form = form;
        }
    }
}
