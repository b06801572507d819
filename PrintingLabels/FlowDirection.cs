namespace PrintingLabels
{
    /// <summary>
    /// Specifies the flow direction of the label content.
    /// </summary>
    public enum FlowDirection
    {
        /// <summary>
        /// Content flows from left to right.
        /// </summary>
        LeftToRight = 0,
        /// <summary>
        /// Content flows from right to left.
        /// </summary>
        RightToLeft = 1
    }
}
