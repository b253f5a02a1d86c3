namespace AlvaTro.Windows.Stock.Primitives {

    /// <summary>
    /// Type of the ValueAxis.
    /// </summary>
    public enum ValueAxisType {

        /// <summary>
        /// All graphs use the same value axis and they are drawn one of the other, by value.
        /// </summary>
        Linear,

        /// <summary>
        /// All graph use the same value axis. Each graph stacks on top of the previous one.
        /// </summary>
        Stacked,

        /// <summary>
        /// All graphs use the same value axis. Each graph stacks on top of the previous one, top value being 100%.
        /// </summary>
        Stacked100Percent
    }
}
