using Intuit.LORVIVIO.QBPOSInterop;
using QBPOSShell.Presentation.ItemListCustomizer;
using QBPOSShell.ViewModel.Shared;

namespace QBPOSShell.Utils
{
    /// <summary>
    /// One grid column or detail field of a list layout: the schema field it shows, and where and
    /// how wide it stands.
    /// </summary>
    public class ColumnDefinition : IListMember
    {
        public ColumnDefinition()
        {
            Width = 100;
        }

        /// <summary>
        /// A column for a schema field; document item columns bind through the row's "Data.".
        /// </summary>
        public ColumnDefinition(ServiceField fld, bool docItems) : this()
        {
            FieldId = fld.FieldId;
            Name = (docItems ? "Data." : "") + fld.Name;
            Caption = fld.Caption;
            FieldLength = fld.FieldLength;
            IsSortable = fld.IsSortable;
            FieldType = fld.FieldType;
            ExtFieldType = fld.ExtType;
            LookupType = fld.IsLookup ? (fld.ExtFieldType == FieldExtType.Formula ? FieldLookupType.CalculatedLookup : FieldLookupType.BasicLookup) : FieldLookupType.None;
        }

        public int FieldId { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public double Width { get; set; }
        public bool IsStar { get; set; }
        public int Position { get; set; }
        public bool IsDesignedIn { get; set; }
        public bool IsSortable { get; set; }
        public bool IsHyperlink { get; set; }
        public FieldType FieldType { get; set; }
        public FieldExtType ExtFieldType { get; set; }
        public int FieldLength { get; set; }
        public FieldLookupType LookupType { get; set; }
        public string DisplayFormat { get; set; }
    }
}
