using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// The signed-in session: built after sign-in, returned by GetSessionInfo, persisted inside
    /// LoginPersisterState and sent base64-encoded as JSON in the WKContext header.
    /// </summary>
    public class WkContext
    {
        public long SessionID { get; set; }

        public Guid ContextId { get; set; }

        /// <summary>
        /// Law firm and country, e.g. "acme.it".
        /// </summary>
        public string Site { get; set; }

        public string UserName { get; set; }

        public ClientType ClientType { get; set; }

        /// <summary>
        /// Profile settings of the user, e.g. "MaxStreamLength". Cleared before the context is
        /// persisted.
        /// </summary>
        public IEnumerable<ProfilePropertyInfo> ProfileProperties { get; set; }

        public WKPermission Permissions { get; set; }
    }

    /// <summary>
    /// One name/value entry of WkContext.ProfileProperties.
    /// </summary>
    public class ProfilePropertyInfo
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
