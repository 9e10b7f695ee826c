/*
 * Contract that decides whether a permission path is granted within a WKPermission.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IPermissionChecker
    {
        bool IsGranted(string permissionName, WKPermission permission);
    }
}
