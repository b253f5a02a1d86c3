/*
 * DataGrid template column that takes its cell template from an application resource looked up by
 * name, carries a ColumnDefinition, and raises WidthChanged whenever its Width changes.
 */
using System;
using System.Windows.Controls;
using QBPOSShell.Utils;
using System.Windows;

namespace QBPOSShell.View.Shared
{
    public class TaggedDataGridTemplateColumn : DataGridTemplateColumn, ITaggedDataGridColumn
    {
        static TaggedDataGridTemplateColumn()
        {
            // The Width metadata is overridden for this type only, so every Width change, from
            // code or from the user resizing the column, reaches OnWidthChanged, which forwards it
            // to the instance's event.
            DataGridColumn.WidthProperty.OverrideMetadata(
                typeof(TaggedDataGridTemplateColumn), 
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnWidthChanged)));
        }

        public TaggedDataGridTemplateColumn(string templateName)
        {
            // Application.Current must exist here; an unknown key leaves CellTemplate null.
            CellTemplate = (DataTemplate)Application.Current.TryFindResource(templateName);
        }

        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaggedDataGridTemplateColumn)d).RaiseWidthChanged();
        }

        public QBPOSShell.Utils.ColumnDefinition ColumnDef { get; set; }

        public event EventHandler<EventArgs> WidthChanged;

        private void RaiseWidthChanged()
        {
            var evt = this.WidthChanged;
            if (null != evt)
                evt(this, new EventArgs());
        }
    }
}
