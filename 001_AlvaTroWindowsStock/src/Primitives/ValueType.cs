namespace AlvaTro.Windows.Stock.Primitives {

    /// <summary>
    /// Input type for values on ValueAxis.
    /// </summary>
    public enum ValueType {

        /// <summary>
        /// Normal numbers are passed to the ValueAxis
        /// </summary>
        Number = 0,

        /// <summary>
        /// The same input format rules as on the duration axis
        /// </summary>
        Duration
    }
}
