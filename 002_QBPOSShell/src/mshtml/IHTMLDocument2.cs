/*
 * COM interop interface marked for type equivalence; it declares only the forms getter, which is
 * called by DispId and returns an interface pointer.
 */
namespace mshtml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        IHTMLElementCollection forms
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0x3f2)]
            get;
        }
    }
}
