/*
 * Declares embedded interop views of Outlook types: the delegate for the application ItemSend
 * event and the AddressEntry interface. Each type is matched to the real Outlook type by its GUID
 * or type library identifier, so no Outlook interop assembly is needed at runtime. Every member is
 * called through its DispId. Strings cross the COM boundary as BSTRs, and object results are
 * marshalled as COM interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Outlook passes the item being sent as an IDispatch. Setting Cancel to true through the ref
    /// parameter stops the send.
    /// </summary>
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.ApplicationEvents_11_ItemSendEventHandler")]
    public delegate void ApplicationEvents_11_ItemSendEventHandler([In][MarshalAs(UnmanagedType.IDispatch)] object Item, [In][Out] ref bool Cancel);

    /// <summary>
    /// AddressEntry stands for one Outlook address book entry. GetExchangeUser gives the Exchange
    /// view of that entry, and PropertyAccessor allows reading raw MAPI properties from it.
    /// </summary>
    [Guid("0006304B-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeIdentifier]
    public interface AddressEntry
    {
        /// <summary>
        /// https://learn.microsoft.com/en-us/office/vba/api/outlook.addressentry.address
        /// </summary>
        [DispId(12291)]
        string Address
        {
            // The getter and setter share DispId 12291. COM tells property get and property put
            // apart by the kind of invocation, not by separate IDs.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12291)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter marshals the new value in as a BSTR, the same as the getter returns.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12291)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/office/vba/api/outlook.addressentry.name
        /// </summary>
        [DispId(12289)]
        string Name
        {
            // DispId 12289 is used for both the read and the write of the display name.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12289)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12289)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/office/vba/api/outlook.addressentry.type
        /// </summary>
        [DispId(12290)]
        string Type
        {
            // Type holds the address type string of the entry, which tells how Address is to be
            // read.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12290)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(12290)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// https://learn.microsoft.com/en-us/previous-versions/office/developer/office2007/bb219212(v=office.12)
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(64241)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ExchangeUser GetExchangeUser();


        /// <summary>
        /// https://learn.microsoft.com/en-us/office/vba/api/outlook.addressentry.addressentryusertype
        /// </summary>
        [DispId(64242)]
        OlAddressEntryUserType AddressEntryUserType { [MethodImpl(MethodImplOptions.InternalCall), DispId(64242)] get; }

        /// <summary>
        /// https://learn.microsoft.com/en-us/office/vba/api/outlook.addressentry.propertyaccessor
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            // The accessor is marshalled as a COM interface pointer, not as IDispatch.
            [MethodImpl(MethodImplOptions.InternalCall), DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
