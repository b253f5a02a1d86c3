/*
 * Sets up the generic lookup for departments. It requests the SID, name and code fields, maps them
 * onto DepartmentLookupEntry and sorts entries by name. Paged loading and change handling come
 * from the base class.
 */
using System;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.Lookup
{
    public class DepartmentLookup : LookupBase<DepartmentLookupEntry>
    {
        public DepartmentLookup(POSService posService)
            : base(posService)
        {
            Fields = "DeptSID%2CDCSName%2CDCS";
            SchemaType = SchemaType.Category;
            OrderSelector = i => i.Name;
        }

        protected override void ReadXMLProperty(DepartmentLookupEntry entry, String name, String value)
        {
            switch (name)
            {
                // Element names not listed here are ignored. A SID that does not parse as Int64
                // throws.
                case "DeptSID":
                    entry.SID = Int64.Parse(value);
                    break;
                case "DCSName":
                    entry.Name = value;
                    break;
                case "DCS":
                    entry.Code = value;
                    break;
            }
        }
    }

    public class DepartmentLookupEntry : LookupEntryBase
    {
        public string Name { get; set; }

        public string Code { get; set; }
    }
}
