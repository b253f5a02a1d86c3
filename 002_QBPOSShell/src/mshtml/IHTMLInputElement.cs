/*
 * Type-equivalent COM input interface that declares only value, whose getter and setter share one
 * DispId and pass the text as a BSTR both ways.
 */
namespace mshtml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier]
    [Guid("3050F5D2-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLInputElement
    {
        string value
        {
            [DispId(-2147413011)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-2147413011)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
