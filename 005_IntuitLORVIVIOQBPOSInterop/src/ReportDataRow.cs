/*
 * Holds one report row's values and exposes them to data binding through the type-descriptor
 * interface, with the owning list supplying the column properties. GetProperties returns the owner
 * list's Properties, so Owner must be set before the row is bound or indexed by name. The
 * remaining descriptor calls fall back to TypeDescriptor's default lookup for this object. A data
 * row can carry its own list of detail rows, created on the first AddDetailRow with that list's
 * columns.
 */
using System;
using System.ComponentModel;
// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ReportDataRow : ICustomTypeDescriptor
    {
        private readonly RowType _rowType;
        /// <summary>
        /// Read by ReportColumnDescriptor.GetValue at each column's ColumnNo; only the array
        /// reference is readonly, not its cells.
        /// </summary>
        internal readonly object[] RowValues;
        private ReportDataList _ownerList;
        private ReportDataList _details;

        public ReportDataList Owner { get { return _ownerList;} set { _ownerList = value;} }

        /// <summary>
        /// Gets a value indicating whether this ReportDataRow is a subtotal row.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a subtotal row; otherwise, <c>false</c>.
        /// </value>
        public bool IsSubtotalRow { get { return _rowType == RowType.Subtotal;} }

        public bool IsTotalRow { get { return _rowType == RowType.Total; } }

        /// <summary>
        /// Gets the details collection.
        /// </summary>
        /// <value>
        /// The details.
        /// </value>
        public ReportDataList Details { get { return _details; } }

        internal ReportDataRow(RowType rowType, object[] rowValues)
        {
            _rowType = rowType;
            // Clones the given array so later writes to the caller's array do not change this row.
            RowValues = (object[])rowValues.Clone();
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true); 
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Throws NullReferenceException if Owner was never set.
            return _ownerList.Properties;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, and every column property is returned.
            return GetProperties();
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// Adds detail row into the details list.
        /// </summary>
        /// <param name="detailRow">The detail row to add.</param>
        /// <param name="detailColumns">Detail columns collection</param>
        public void AddDetailRow(ReportDataRow detailRow, ReportColumn[] detailColumns)
        {
            // Detail columns are set only on the first call; detailColumns passed on later calls
            // are ignored.
            if(_details == null)
            {
                _details = new ReportDataList();
                _details.SetReportColumns(detailColumns);
            }

            _details.Add(detailRow);
        }

        public object this[string index]
        {
            get
            {
                // Finds the property by name ignoring case, then reads through that descriptor; an
                // unknown name gives null.
                PropertyDescriptor prop = GetProperties().Find(index, true);
                if (prop != null)
                    return prop.GetValue(this);
                return null;
            }
        }

    }
}
