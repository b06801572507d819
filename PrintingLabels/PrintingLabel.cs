using DYMO.Label.Framework;
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;

namespace PrintingLabels
{

    /// <summary>
    /// Wraps one DYMO label template plus the printer and print settings used with it. Most members
    /// open the template lazily on first use, so TemplateFileName must be set before calling them.
    /// </summary>
    public class PrintingLabel : IDisposable
    {
        #region Variables
        private bool isInitialized;
        private string templateFileName;
        private string printerName;
        private PrintParams printParams = new PrintParams();
        private ILabel pLabel;

        /// <summary>
        /// Holds the PNG streams handed to the framework by SetObjectValue(Image). They stay open
        /// until Dispose, so every image set on a long-lived instance adds one stream here.
        /// </summary>
        private List<IDisposable> disposableList = new List<IDisposable>();
        #endregion

        #region Properties
        /// <summary>
        /// Gets printing settings.
        /// </summary>
        /// <value>Instance of <see cref="PrintParams">PrintParams</see> class.</value>
        public PrintParams PrintParams
        {
            get
            {
                return printParams;
            }
            protected set
            {
                printParams = value;
            }
        }

        /// <summary>
        /// Gets or sets printer name.
        /// </summary>
        /// <returns>Printer name.</returns>
        public string PrinterName
        {
            get
            {
                return printerName;
            }
            set
            {
                printerName = value;
            }
        }

        /// <summary>
        /// Gets or sets the template file name.
        /// If the value changed, several internal properties will be reset.
        /// </summary>
        /// <returns>Full template file name.</returns>
        public string TemplateFileName
        {
            get
            {
                return templateFileName;
            }
            set
            {
                // The string comparison is by value, so assigning the same file name again keeps
                // the already opened label.
                if (templateFileName != value)
                {
                    templateFileName = value;

                    // Dropping the label means the next call reopens the template from disk, and
                    // any text or images set on the previous label are lost.
                    Deinitialize();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component is initialized.
        /// </summary>
        /// <returns>True if initilized, otherwise false.</returns>
        public bool IsInitialized
        {
            get
            {
                return isInitialized;
            }
            protected set
            {
                isInitialized = value;
            }
        }

        /// <summary>
        /// Checks whether the printer is connected.
        /// </summary>
        /// <returns>True if printer is connected, otherwise false.</returns>
        public bool IsPrinterConnected
        {
            get
            {
                return CheckIsPrinterConnected(PrinterName);
            }
        }

        /// <summary>
        /// Gets an array of existing object names.
        /// </summary>
        /// <value>The array of existing object names.</value>
        public IEnumerable<string> ObjectNames
        {
            get
            {
                // Reading this property can open the template, so it throws ArgumentException when
                // TemplateFileName is null or blank.
                if (!IsInitialized)
                {
                    Initialize();
                }

                if (pLabel != null)
                {
                    return pLabel.ObjectNames;
                }
                // Null only when the framework gave back no label, since a failed open throws
                // before reaching here.
                return null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public void Initialize()
        {
            // routing
            Initialize(TemplateFileName);
        }

        /// <summary>
        /// Initializes the component with passed parameters.

        /// </summary>
        /// <param name="templateFileName">Template file name.</param>
        public void Initialize(string templateFileName)
        {
            // prepare properties
            TemplateFileName = templateFileName;

            // validate
            if (TemplateFileName == null || TemplateFileName.Trim().Length == 0)
                throw new ArgumentException("Template file name cannot be blank.");

            // initialize
            pLabel = DYMO.Label.Framework.Framework.Open(templateFileName);

            // set status
            IsInitialized = true;
        }

        /// <summary>
        /// Deinitializes the component.
        /// </summary>
        protected void Deinitialize()
        {
            // destroy the instance
            if (pLabel != null)
            {
                // Only the reference is released; no Dispose is called on the label here.
                pLabel = null;
            }

            // set status
            IsInitialized = false;

        }

        /// <overloads>
        /// Prints the label.
        /// </overloads>
        /// <summary>
        /// Prints the label assuming <see cref="IsInitialized">IsInitialized</see> is true 
        /// (for DYMO printers).
        /// </summary>
        public void Print()
        {
            // routing
            Print(PrinterName);
        }

        /// <summary>
        /// Prints the label on specified printer (for DYMO printers).
        /// </summary>
        ///<param name="printerName">Printer name.</param>
        public void Print(string printerName)
        {
            // prepare properties
            PrinterName = printerName;

            // initialize if needed
            if (!IsInitialized)
            {
                // Opens the template named by TemplateFileName, so a blank template name throws
                // here before the printer name is checked.
                Initialize();
            }

            // validate
            if (PrinterName == null || PrinterName.Trim().Length == 0)
                throw new ArgumentException("Printer name cannot be blank.");
            // The template must be open before the connection check, because the check looks up
            // the printer by name in the framework's printer list.
            if (pLabel == null)
                throw new NullReferenceException("Printing template cannot be null.");
            // A name that matches no installed printer also fails this check, because GetPrinter
            // returns null for it.
            if (!IsPrinterConnected)
                throw new Exception("Printer is not connected.");

            // print
            pLabel.Print(PrinterName, PrintParams.ConvertToIPrintParams());
        }

        /// <summary>
        /// Clears all object text/image values to indicate empty data. 
        /// This should be called before any object value is changed if objects values are changed before each printing.
        /// </summary>
        public void ClearObjectValues()
        {
            // initialize if needed
            if (!IsInitialized)
            {
                Initialize();
            }

            // Reading ObjectNames repeats the initialization check, so the template is opened at
            // most once across both checks.
            IEnumerable<string> objectNames = this.ObjectNames;
            if (objectNames != null && pLabel != null)
            {
                foreach (string objectName in objectNames)
                {
                    // Every object gets an empty text value, image objects included, whatever
                    // their type.
                    pLabel.SetObjectText(objectName, String.Empty);
                }
            }
        }

        /// <summary>
        /// Associates value to an object by its name.
        /// Values should be changed when getting missing warnings or errors.
        /// </summary>
        /// <param name="objectName">Object name.</param>
        /// <param name="value">Object value.</param>
        public void SetObjectValue(string objectName, string value)
        {
            // initialize if needed
            if (!IsInitialized)
            {
                Initialize();
            }

            // This throws ArgumentNullException when ObjectNames is null, so the null test on the
            // next line never sees a null list.
            List<string> objectNames = new List<string>(this.ObjectNames);
            // Names missing from the template are skipped silently instead of raising an error.
            // Contains compares names by exact, case-sensitive match.
            if (objectNames != null && pLabel != null && objectNames.Contains(objectName))
            {
                pLabel.SetObjectText(objectName, value);
            }
            // Clearing the local has no effect on the label; the list is garbage once the method
            // returns.
            objectNames = null;
        }

        /// <summary>
        /// Associates value to an object by its name.
        /// Values should be changed when getting missing warnings or errors.
        /// </summary>
        /// <param name="objectName">Object name.</param>
        /// <param name="value">Object value.</param>
        public void SetObjectValue(string objectName, Image value)
        {
            // Stays null when the image value is null, so the framework receives a null stream for
            // that object.
            MemoryStream tempStream = null;

            // initialize if needed
            if (!IsInitialized)
            {
                Initialize();
            }

            List<string> objectNames = new List<string>(this.ObjectNames);
            if (objectNames != null && pLabel != null && objectNames.Contains(objectName))
            {
                if (value != null)
                {
                    // create a new temporary stream
                    tempStream = new MemoryStream();

                    // save in memory stream
                    value.Save(tempStream, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the stream at its end; it is rewound so the framework reads the
                    // image from its start.
                    tempStream.Position = 0;
                }

                // Reached for a null image too, passing a null stream. Names not in the template
                // are skipped before this point.
                pLabel.SetImagePngData(objectName, tempStream);
            }
            objectNames = null;

            // store stream for dispose when not needed
            if (tempStream != null)
            {
                // The stream is kept because the framework may still read it after this call. It
                // is released only in Dispose.
                disposableList.Add(tempStream);
            }
        }

        /// <summary>
        /// Renders the DYMO label to PNG image.
        /// </summary>
        /// <returns>An instance of Image class.</returns>
        public Image RenderToPngImage()
        {
            // initialize if needed
            if (!IsInitialized)
            {
                Initialize();
            }

            // validate
            if (pLabel == null)
                throw new NullReferenceException("Printing template cannot be null.");

            // A fresh render parameter set is created on every call, so only the flow direction
            // differs from the defaults.
            ILabelRenderParams renderParams = new LabelRenderParams();

            // render
            try
            {
                // prepare a printer object
                var printer = GetPrinter(PrinterName);

                // The cast works only while the values of this library's FlowDirection enum line
                // up with the framework's enum.
                renderParams.FlowDirection = (DYMO.Label.Framework.FlowDirection)PrintParams.FlowDirection;

                // render
                byte[] bytes = pLabel.RenderAsPng(printer, renderParams);

                // This memory stream is never disposed here. GDI+ needs the source stream to stay
                // open for the life of an Image created from a stream.
                return Image.FromStream(new MemoryStream(bytes));
            }
            finally
            {
                renderParams = null;
            }

        }

        /// <summary>
        /// Returns the object type by object name.
        /// </summary>
        /// <param name="objectName">Object name.</param>
        /// <returns>Object type.</returns>
        /// <remarks>Only a few member object types are currently recognized.</remarks>
        public ObjectType GetObjectType(string objectName)
        {
            // validate
            if (objectName == null || objectName.Trim().Length == 0)
                return ObjectType.Unknown;

            // initialize if needed
            if (!IsInitialized)
            {
                Initialize();
            }

            if (pLabel == null)
                return ObjectType.Unknown;

            // A blank name returns Unknown before this point, so the template is never opened for
            // it.
            ILabelObject lblObject = pLabel.GetObjectByName(objectName);
            if (lblObject == null)
                return ObjectType.Unknown;

            // The first matching interface wins, so a framework object that implements several of
            // these interfaces gets the type of the earliest check.
            if (lblObject is IImageObject)
                return ObjectType.Image;
            else if (lblObject is IAddressObject)
                return ObjectType.Address;
            else if (lblObject is IBarcodeObject)
                return ObjectType.Barcode;
            else if (lblObject is ICircularTextObject)
                return ObjectType.CircularText;
            else if (lblObject is ICounterObject)
                return ObjectType.Counter;
            else if (lblObject is IDateTimeObject)
                return ObjectType.DateTime;
            else if (lblObject is IShapeObject)
                return ObjectType.Shape;
            else if (lblObject is ITextObject)
                return ObjectType.Text;
            else
                return ObjectType.Unknown;
        }

        /// <summary>
        /// Gets the names of the available printers.
        /// </summary>
        /// <returns>The list of printer names.</returns>
        public static List<string> GetPrinterNames()
        {
            List<string> printerNames = new List<string>();
            IPrinters printers = DYMO.Label.Framework.Framework.GetPrinters();
            // Every printer the framework lists is returned, whether or not it is connected.
            foreach (IPrinter printer in printers)
            {
                printerNames.Add(printer.Name);
            }
            return printerNames;
        }

        /// <summary>
        /// Checks whether the printer is connected.
        /// </summary>
        /// <param name="printerName">The printer name to check.</param>
        /// <returns>True if printer is connected, otherwise false.</returns>
        public static bool CheckIsPrinterConnected(string printerName)
        {
            // validate
            if (printerName == null || printerName.Trim().Length == 0)
                return false;

            // get printer
            IPrinter printer = GetPrinter(printerName);
            return printer != null && printer.IsConnected;
        }

        /// <summary>
        /// Gets the printer object by name from a list of framework printers.
        /// </summary>
        /// <param name="printerName">The printer name.</param>
        /// <returns>The printer object, or null if not found.</returns>
        internal static IPrinter GetPrinter(string printerName)
        {
            IPrinters printers = Framework.GetPrinters();
            foreach (IPrinter printer in printers)
            {
                // Names are matched with an exact, case-sensitive comparison. The first match in
                // the framework's order is returned.
                if (printer.Name == printerName)
                {
                    return printer;
                }
            }
            return null;
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes the current bject.
        /// </summary>
        public void Dispose()
        {
            // A second call finds the list already released and has nothing left to do.
            if (disposableList == null)
            {
                return;
            }

            // deinit
            Deinitialize();

            // clears images
            foreach (IDisposable disp in disposableList)
            {
                if (disp != null)
                {
                    disp.Dispose();
                }
            }
            disposableList.Clear();
            // Once this is null, calling SetObjectValue(Image) throws NullReferenceException, and
            // calling Dispose again returns at once.
            disposableList = null;

            // dispose properties
            PrinterName = null;
            // Setting this to null goes through the setter, so it calls Deinitialize a second
            // time.
            TemplateFileName = null;
            // After this, Print and RenderToPngImage throw NullReferenceException, because both
            // read PrintParams.
            PrintParams = null;
        }

        #endregion

    }

}
