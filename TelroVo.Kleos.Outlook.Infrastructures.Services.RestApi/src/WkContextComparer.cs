/*
 * Compares WkContext values by SessionID, Site, UserName and ContextId only, ignoring ClientType;
 * two nulls count as equal. RestUriEnvironment uses it to tell whether the user's context changed.
 */
using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    internal class WkContextComparer : IEqualityComparer<WkContext>
    {
        public bool Equals(WkContext x, WkContext y)
        {
            if (y == null && x == null)
                return true;
            else if (x == null || y == null)
                return false;
            else if (x.SessionID == y.SessionID && x.Site == y.Site && x.UserName == y.UserName && x.ContextId == y.ContextId)
                return true;
            else
                return false;
        }

        public int GetHashCode(WkContext context)
        {
            // Combines the same four fields that Equals compares, so equal contexts hash equally.
            return context.SessionID.GetHashCode() ^ context.Site.GetHashCode() ^ context.UserName.GetHashCode() ^ context.ContextId.GetHashCode();
        }
    }
}
