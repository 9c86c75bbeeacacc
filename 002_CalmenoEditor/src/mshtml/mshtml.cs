/*
 * Declares late-bound COM views of browser DOM objects, so managed code can read elements, find
 * them by id, read attributes and input values, attach event handlers, click inputs and submit
 * forms. Each interface is IDispatch-based, so calls go through Invoke by the DispId on each
 * member, and returned objects come back as object for the caller to cast to whichever interface
 * fits.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace mshtml
{
    /// <summary>
    /// TypeIdentifier lets the runtime treat this as equivalent to other declarations carrying the
    /// same Guid; HTMLFormElement below uses that Guid too.
    /// </summary>
    [Guid("3050F510-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("item"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, ComImport]
    public interface DispHTMLFormElement
    {
        /// <summary>
        /// Strings cross as BSTRs and the VARIANT result becomes object; lFlags defaults to 0, so
        /// callers may pass only the attribute name.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(-2147417610), MethodImpl(MethodImplOptions.PreserveSig)]
        object getAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
        /// <summary>
        /// Returned as a bare IDispatch object; a caller casts it to IHTMLElementCollection to
        /// enumerate or index the form's elements.
        /// </summary>
        object all
        {
            [DispId(-2147417074), MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        [DispId(1009), MethodImpl(MethodImplOptions.PreserveSig)]
        void submit();
    }
    [TypeIdentifier, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface IHTMLElement
    {
        [DispId(-2147417610)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
        string tagName { [DispId(-2147417108)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    [ComImport, TypeIdentifier, Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement2
    {
        [DispId(-2147417605)]
        bool attachEvent([In, MarshalAs(UnmanagedType.BStr)] string @event, [In, MarshalAs(UnmanagedType.IDispatch)] object pdisp);
        [DispId(-2147417604)]
        void detachEvent([In, MarshalAs(UnmanagedType.BStr)] string @event, [In, MarshalAs(UnmanagedType.IDispatch)] object pdisp);
    }
    /// <summary>
    /// The browser's document, reached through IDispatch by the DispIds below.
    /// </summary>
    [ComImport, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        IHTMLElementCollection all { [DispId(1003)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1088)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object getElementById([In, MarshalAs(UnmanagedType.BStr)] string v);
    }
    [ComImport, Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElementCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId 0 is the default member; name and index are both optional VARIANTs, so callers
        /// may look up by name or id, by position, or both.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
        /// <summary>
        /// Hides IEnumerable.GetEnumerator so foreach goes through DispId -4, whose IEnumVARIANT
        /// result the custom marshaler wraps as a managed IEnumerator.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
        new System.Collections.IEnumerator GetEnumerator();
    }
    [ComImport, Guid("3050F510-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLFormElement
    {
        [DispId(-2147417610)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
        IHTMLElementCollection all { [DispId(-2147417074)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1009)]
        void submit();
    }
    [ComImport, Guid("3050F57D-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLInputElement
    {
        [DispId(-2147417610)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object getAttribute([In, MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In] int lFlags = 0);
        /// <summary>
        /// Getter and setter share one DispId; Invoke tells them apart by its property-get or
        /// property-put flag, so assigning writes the input's value.
        /// </summary>
        string value { [DispId(-2147413011)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147413011)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(-2147417612)]
        void click();
    }
}
