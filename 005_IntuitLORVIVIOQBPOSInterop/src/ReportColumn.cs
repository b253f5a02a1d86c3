/*
 * Describes one report column filled by ReportHelper.ParseColumnDescription. ColumnNo is also its
 * index in the returned array.
 */
namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class ReportColumn
    {
        public int VisualNo;
        public int ColumnNo;
        public int Width;
        public string Caption;
        public FieldType DataType;
        public string FieldType;
        public bool Dimension;
        public bool Hidden;
        public bool Sortable;
        public SortOrder SortOrder;
        public int FieldId;
        public int DataSource;
    }
}
