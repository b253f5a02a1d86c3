using System;

namespace AlvaTro.Windows.Stock.Util {
    /// <summary>
    /// Types of invalidations.
    /// </summary>
    [Flags]
    public enum InvalidationType {

        /// <summary>
        /// Measure.
        /// </summary>
        Measure = 1,

        /// <summary>
        /// Arrange.
        /// </summary>
        Arrange = 2,

        /// <summary>
        /// Visual.
        /// </summary>
        Visual = 4,

        /// <summary>
        /// Measures parent.
        /// </summary>
        ParentMeasure = 8,

        /// <summary>
        /// Arranges parent.
        /// </summary>
        ParentArrange = 16,
    }
}
