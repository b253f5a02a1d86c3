namespace AlvaTro.Windows.Stock.Primitives {

    /// <summary>
    /// Defines bullet type.
    /// </summary>
    public enum EventBulletType {

        /// <summary>
        /// Inherits value from the upper level setting.
        /// </summary>
        Inherit = 0,

        /// <summary>
        /// No bullet.
        /// </summary>
        None,

        /// <summary>
        /// Sign bullet.
        /// </summary>
        Sign,

        /// <summary>
        /// Flag bullet.
        /// </summary>
        Flag,

        /// <summary>
        /// Pin bullet.
        /// </summary>
        Pin,

        /// <summary>
        /// Round bullet.
        /// </summary>
        Round,

        /// <summary>
        /// Square bullet.
        /// </summary>
        Square,

        /// <summary>
        /// Bullet in the form of horizontal line.
        /// </summary>
        HorizontalLine,

        /// <summary>
        /// Bullet in the form of vertical line.
        /// </summary>
        VerticalLine,

        /// <summary>
        /// Up-pointed arrow bullet.
        /// </summary>
        ArrowUp,

        /// <summary>
        /// Down-pointer arrow bullet.
        /// </summary>
        ArrowDown,

        /// <summary>
        /// Left-pointing triangle.
        /// </summary>
        TriangleLeft,

        /// <summary>
        /// Right-pointing triangle.
        /// </summary>
        TriangleRight,

        /// <summary>
        /// A horizontal band.
        /// </summary>
        HorizontalBand,

        /// <summary>
        /// A vertical band.
        /// </summary>
        VerticalBand,

        /// <summary>
        /// Highlight of graphs.
        /// </summary>
        GraphHighlight
    }
}
