namespace PrintingLabels
{
    /// <summary>
    /// Represents the print quality.
    /// </summary>
    public enum LabelWriterPrintQuality
    {
        /// <summary>
        /// Text or image with text.
        /// </summary>
        Text = 0,
        /// <summary>
        /// Barcodes and graphics.
        /// </summary>
        BarcodeAndGraphics = 1,
        /// <summary>
        /// Best suited print quality will be chosen.
        /// </summary>
        Auto = 2
    }
}
