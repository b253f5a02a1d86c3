using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    /// <summary>
    /// Bindable list of report rows. Its properties are one ReportColumnDescriptor per report column,
    /// which every row it holds takes as its own.
    /// </summary>
    public class ReportDataList : Collection<ReportDataRow>, ITypedList
    {
        PropertyDescriptorCollection _properties = new PropertyDescriptorCollection(new PropertyDescriptor[0]);

        public PropertyDescriptorCollection Properties { get { return _properties; } }

        public ReportColumn[] DetailColumns { get; set; }

        public void SetReportColumns(ReportColumn[] columns)
        {
            _properties = new PropertyDescriptorCollection(columns
                .Select(col => (PropertyDescriptor)new ReportColumnDescriptor("Column" + col.ColumnNo, col)).ToArray());
        }

        /// <summary>
        /// Adds a top row, or a detail row under parentRow; returns the new row.
        /// </summary>
        public object AddRowValues(object parentRow, object[] values, RowType rowType)
        {
            var row = new ReportDataRow(rowType, values);
            var parent = parentRow as ReportDataRow;
            if (parent != null)
                parent.AddDetailRow(row, DetailColumns);
            else
                Add(row);
            return row;
        }

        protected override void InsertItem(int index, ReportDataRow item)
        {
            item.Owner = this;
            base.InsertItem(index, item);
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return _properties;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return GetType().Name;
        }
    }
}
