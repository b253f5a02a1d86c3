/*
 * Type-equivalent COM element collection that can be enumerated with foreach; item, the default
 * member at DispId 0, takes an optional name and index passed as VARIANTs and returns an IDispatch
 * object.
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
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElementCollection : IEnumerable
    {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
