using System;

namespace PrintingLabels
{
    /// <summary>
    /// Represents a type of object to be printed.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// The default value of the enum, 0. GetObjectType returns it for blank names, unknown
        /// names and object kinds it does not map.
        /// </summary>
        Unknown,
        /// <summary>
        /// Text
        /// </summary>
        Text,
        /// <summary>
        /// Addresses
        /// </summary>
        Address,
        /// <summary>
        /// Images including logos, signatures etc.
        /// </summary>
        Image,
        /// <summary>
        /// Barcodes
        /// </summary>
        Barcode,
        /// <summary>
        /// Text on circle
        /// </summary>
        CircularText,
        /// <summary>
        /// Autoincrementing text
        /// </summary>
        Counter,
        /// <summary>
        /// Displays date/time
        /// </summary>
        DateTime,
        /// <summary>
        /// Shapes such as rectangles, ellipses, etc.
        /// </summary>
        Shape
    }
}
