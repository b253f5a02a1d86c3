namespace AlvaTro.Windows.Stock.Primitives {

    /// <summary>
    /// Date fields passed to the chart, or when a custom period is added. This setting mostly affects duration-based charts.
    /// </summary>
    public enum DurationInputFormat {

        /// <summary>
        /// Date/time fields represent value in ticks.
        /// </summary>
        Ticks = 0,

        /// <summary>
        /// Date/time fields represent value in milliseconds. 
        /// </summary>
        Milliseconds,

        /// <summary>
        /// Date/time fields represent value in seconds. 
        /// </summary>
        Seconds,

        /// <summary>
        /// Date/time fields represent value in minutes. 
        /// </summary>
        Minutes,

        /// <summary>
        /// Date/time fields represent value in hours. 
        /// </summary>
        Hours,

        /// <summary>
        /// Date/time fields represent value in days.
        /// </summary>
        Days
    }
}
