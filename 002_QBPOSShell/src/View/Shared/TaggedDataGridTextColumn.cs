/*
 * Extends the DataGrid text column with a ColumnDefinition and a WidthChanged event, both exposed
 * through ITaggedDataGridColumn. Setting ColumnDef picks one of two shared TextBlock styles:
 * Number fields are right-aligned and all other fields keep the default alignment. Overriding
 * WidthProperty metadata makes each change of Width on this type raise WidthChanged, so owners can
 * react to resizing without watching the dependency property themselves.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using QBPOSShell.Utils;
using ColumnDefinition = QBPOSShell.Utils.ColumnDefinition;

namespace QBPOSShell.View.Shared
{
    public interface ITaggedDataGridColumn
    {
        ColumnDefinition ColumnDef { get; }
        event EventHandler<EventArgs> WidthChanged;
    }

    public class TaggedDataGridTextColumn : DataGridTextColumn, ITaggedDataGridColumn
    {
        public TaggedDataGridTextColumn()
            : base()
        { }

        /// <summary>
        /// Both styles are built once and sealed in the static constructor, so every instance can
        /// share them.
        /// </summary>
        public static readonly Style NumericStyle;
        public static readonly Style TextStyle;

        static TaggedDataGridTextColumn()
        {
            NumericStyle = new Style(typeof(TextBlock));
            NumericStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 0, 4, 0)));
            NumericStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            NumericStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            NumericStyle.Seal();
            TextStyle = new Style(typeof(TextBlock));
            TextStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 0, 4, 0)));
            TextStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            TextStyle.Seal();

            // WPF merges change callbacks on override, so the base column's own width handling
            // still runs before OnWidthChanged.
            WidthProperty.OverrideMetadata(typeof(TaggedDataGridTextColumn), new FrameworkPropertyMetadata(OnWidthChanged));
        }

        ColumnDefinition _columnDef;
        public ColumnDefinition ColumnDef
        {
            get { return _columnDef; }
            set
            {
                _columnDef = value;
                // Setting null keeps whatever ElementStyle was set before.
                if (_columnDef != null)
                {
                    ElementStyle = (_columnDef.FieldType == Intuit.LORVIVIO.QBPOSInterop.FieldType.Number) ? NumericStyle : TextStyle;
                }
            }
        }

        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaggedDataGridTextColumn)d).RaiseWidthChanged();
        }

        public event EventHandler<EventArgs> WidthChanged;
        private void RaiseWidthChanged()
        {
            // The column is the sender and the args are empty; with no subscribers a resize does
            // nothing extra.
            if (WidthChanged != null) WidthChanged(this, new EventArgs());
        }
    }
}
