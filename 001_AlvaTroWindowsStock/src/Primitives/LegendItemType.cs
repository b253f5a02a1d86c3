namespace AlvaTro.Windows.Stock.Primitives {

    /// <summary>
    /// What is shown for graph in legend
    /// </summary>
    public enum LegendItemType {

        /// <summary>
        /// Nothing is shown.
        /// </summary>
        None = 0,

        /// <summary>
        /// Selected value is shown.
        /// </summary>
        Value,

        /// <summary>
        /// Value change in comparison to a previously selected graph item is shown.
        /// </summary>
        ValueChange,

        /// <summary>
        /// Percent value change in comparison to a previously selected graph item is shown.
        /// </summary>
        PercentChange,

        /// <summary>
        /// Open and close value is shown.
        /// </summary>
        OpenClose,

        /// <summary>
        /// OHLC (Open, High, Low, Close) values are shown.
        /// </summary>
        Ohlc
    }
}
