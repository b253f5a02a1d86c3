/*
 * COM interop interface marked for type equivalence that exposes only the tagName getter, called
 * by DispId and returned as a BSTR.
 */
namespace mshtml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
        string tagName
        {
            [DispId(-2147417108)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
