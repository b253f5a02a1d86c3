namespace QBPOSShell.Utils
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// provides common interface for grid columns to support width grouping interface
    /// </summary>
    public interface ITaggedDataGridColumn
    {
        /// <summary>
        /// column definition
        /// </summary>
        ColumnDefinition ColumnDef { get; }

        /// <summary>
        /// width changed event
        /// </summary>
        event System.EventHandler<System.EventArgs> WidthChanged;

        /// <summary>
        /// Gets or sets a value indicating whether column is hyperlink
        /// </summary>
        bool IsHyperLink { get; set; }
    }
}
