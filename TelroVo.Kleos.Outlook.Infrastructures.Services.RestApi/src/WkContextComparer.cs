using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Identifies a context by session, site, user name and context id; ClientType is ignored.
    /// </summary>
    internal class WkContextComparer : IEqualityComparer<WkContext>
    {
        public bool Equals(WkContext b1, WkContext b2)
        {
            if (b2 == null && b1 == null)
                return true;
            else if (b1 == null || b2 == null)
                return false;
            else if (b1.SessionID == b2.SessionID && b1.Site == b2.Site && b1.UserName == b2.UserName && b1.ContextId == b2.ContextId)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Throws on a null context or a null field; XOR of the four field hashes, so swapped equal
        /// values hash alike.
        /// </summary>
        public int GetHashCode(WkContext bx)
        {
            var hCode = bx.SessionID.GetHashCode() ^ bx.Site.GetHashCode() ^ bx.UserName.GetHashCode() ^ bx.ContextId.GetHashCode();
            return hCode.GetHashCode();
        }
    }
}
