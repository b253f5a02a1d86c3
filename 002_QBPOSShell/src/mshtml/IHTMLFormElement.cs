/*
 * Type-equivalent COM form interface shaped like the element collection: it can be enumerated, and
 * item at DispId 0 takes an optional name and index as VARIANTs and returns IDispatch.
 */
namespace mshtml
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier]
    [DefaultMember("item")]
    [Guid("3050F1F7-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLFormElement : IEnumerable
    {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
