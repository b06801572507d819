namespace PrintingLabels
{
    /// <summary>
    /// Represents the roll selection.
    /// </summary>
    public enum RollSelection
    {
        /// <summary>
        /// Best suited roll will be chosen.
        /// </summary>
        Auto = 15,
        /// <summary>
        /// The right side of the dual roll stock.
        /// </summary>
        Right = 257,
        /// <summary>
        /// The left side of the dual roll stock.
        /// </summary>
        Left = 258
    }
}
