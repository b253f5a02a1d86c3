namespace mshtml
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Local COM type for the base of IHTMLDocument2; no member of its own is used.
    /// </summary>
    [ComImport, TypeIdentifier]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    public interface IHTMLDocument
    {
    }
}
