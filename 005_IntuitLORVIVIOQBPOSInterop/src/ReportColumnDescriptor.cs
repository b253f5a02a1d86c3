/*
 * Exposes one report column as a read-only property of ReportDataRow, so data binding and
 * type-descriptor lookups can read a row's cell by column. The value is taken from the row's
 * RowValues array at the column's ColumnNo. The property type is mapped from the column's
 * FieldType.
 */
using System;
using System.ComponentModel;
// ReSharper disable CheckNamespace

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ReportColumnDescriptor : PropertyDescriptor
    {
        public ReportColumn ReportColumn { get; internal set; }

        /// <summary>
        /// Null attributes go to the base descriptor; name is the property name that lookups match,
        /// while the column supplies index, caption, width and type.
        /// </summary>
        public ReportColumnDescriptor(string name, ReportColumn column)
            :base(name, null)
        {
            ReportColumn = column;
        }

        public int DataIndex { get { return ReportColumn.ColumnNo; } }

        public int VisualIndex { get { return ReportColumn.VisualNo; } }

        public int Width { get { return ReportColumn.Width; } }

        public bool Sortable { get { return ReportColumn.Sortable; } }

        public string Caption { get { return ReportColumn.Caption; } }
 
        public override object GetValue(object component)
        {
            if (component == null) return null;

            if(component is ReportDataRow)
            {
                ReportDataRow arow = (ReportDataRow)component;
                // Guards the index, so a negative ColumnNo or one past the end of a shorter row
                // yields null instead of throwing; a component that is not a ReportDataRow also
                // gives null.
                if(DataIndex >= 0 && DataIndex < arow.RowValues.Length)
                    return arow.RowValues[DataIndex];
            }
            return null;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Does nothing, in line with IsReadOnly returning true; cell values only come from the
        /// report itself.
        /// </summary>
        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return typeof(ReportDataRow); }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override Type PropertyType
        {
            get
            {
                // With no column attached the type falls back to string, and any FieldType not
                // listed below does the same.
                if (ReportColumn == null) return typeof (string);
                switch(ReportColumn.DataType)
                {
                    case FieldType.Boolean:
                        return typeof(bool);

                    case FieldType.Int32:
                        return typeof(int);

                    case FieldType.Int64:
                        return typeof(long);

                    case FieldType.Double:
                        return typeof(double);

                    case FieldType.Date:
                        return typeof(DateTime);

                    case FieldType.String:
                        return typeof(string);

                    default:
                        return typeof(String);
                }
            }
        }
    }
}
