using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Grants of the signed-in user, checked by PermissionChecker.
    /// </summary>
    public class WKPermission
    {
        /// <summary>
        /// Module names, compared ignoring case.
        /// </summary>
        public IEnumerable<string> ModuleGrants { get; set; }

        /// <summary>
        /// Lower-case "objecttype" or "objecttype/operation" entries, compared exactly.
        /// </summary>
        public IEnumerable<string> ObjectTypeOperationGrants { get; set; }
    }
}
