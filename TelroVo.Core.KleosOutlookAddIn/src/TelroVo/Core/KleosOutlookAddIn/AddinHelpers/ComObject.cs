using System.Runtime.InteropServices;

namespace TelroVo.Core.KleosOutlookAddIn.AddinHelpers
{
    internal static class ComObject
    {
        /// <summary>
        /// Marshal.ReleaseComObject for a COM object; anything else (null, or a .NET object) is left alone,
        /// where ReleaseComObject would throw. Returns the new reference count, 0 when nothing was released.
        /// </summary>
        internal static int Release(object o) => o != null && Marshal.IsComObject(o) ? Marshal.ReleaseComObject(o) : 0;
    }
}
