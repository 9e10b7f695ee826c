/*
 * Declares embedded COM interop views of Office core types. The add-in uses them for the ribbon
 * and for contact cards and language settings. TypeIdentifier marks each type for type
 * equivalence, so the runtime matches it to the real Office type by GUID or by the given library
 * GUID and name rather than needing an interop assembly. The DispId on each member is the dispatch
 * ID used in late-bound calls, so it must keep the Office value for the call to reach the right
 * member.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Indexed by an MsoAppLanguageID value, the LanguageID getter returns the language ID number
    /// Office holds for that kind of setting, such as the install or UI language.
    /// </summary>
    [TypeIdentifier]
    [Guid("000C0353-0000-0000-C000-000000000046")]
    [ComImport]
    public interface LanguageSettings : _IMsoDispObj
    {
        [IndexerName("LanguageID")]
        [DispId(1)]
        int this[[In] MsoAppLanguageID Id]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoContactCardAddressType")]
    [Guid("EC67AF3B-F2DF-4A52-9B85-E06A7FF28DB7")]
    public enum MsoContactCardAddressType
    {
        /// <summary>
        /// These members carry the default values 0 to 3 in declared order, so reordering them
        /// changes which COM number each name stands for.
        /// </summary>
        msoContactCardAddressTypeUnknown,
        msoContactCardAddressTypeOutlook,
        msoContactCardAddressTypeSMTP,
        msoContactCardAddressTypeIM
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAppLanguageID")]
    public enum MsoAppLanguageID
    {
        /// <summary>
        /// Explicit values start at 1 and are passed as the indexer argument of LanguageSettings.
        /// </summary>
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    /// <summary>
    /// Office calls GetCustomUI with a ribbon ID and loads the returned string as the ribbon XML
    /// markup for that ribbon.
    /// </summary>
    [TypeIdentifier]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonExtensibility
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(1)]
        string GetCustomUI([In][MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    [TypeIdentifier]
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonUI
    {
        /// <summary>
        /// Invalidate makes Office query the callbacks of every custom control again, while
        /// InvalidateControl does this only for the control with the given ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void Invalidate();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void InvalidateControl([In][MarshalAs(UnmanagedType.BStr)] string ControlID);
    }

    [TypeIdentifier]
    [Guid("000C03F0-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IMsoContactCard : _IMsoDispObj
    {
        [DispId(1)]
        string Address
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(2)]
        MsoContactCardAddressType AddressType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }
    }

    [TypeIdentifier]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IRibbonControl
    {
        /// <summary>
        /// Context is marshalled as IDispatch and holds the Office window object, such as an
        /// Outlook explorer or inspector, in which the clicked control lives.
        /// </summary>
        [DispId(2)]
        object Context
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
    }
}
