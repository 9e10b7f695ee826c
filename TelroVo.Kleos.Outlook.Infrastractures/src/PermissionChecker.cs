/*
 * Permission checks against a WKPermission. The extension helpers build slash-separated paths with
 * leading '*' segments, and IsGranted counts those stars to pick the grant list to search. No star
 * means a module grant, and one star means an object-type or object-type/operation grant. Three
 * stars, a task grant, throw, and any other star count gives false. Matching ignores case on both
 * sides.
 */
using System;
using System.Linq;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public class PermissionChecker : IPermissionChecker
    {
        public bool IsGranted(string permissionName, WKPermission permission)
        {
            // Lowercasing keeps null as null, so a null or empty name falls through to false.
            permissionName = permissionName?.ToLower();
            var isGranted = false;
            if (!string.IsNullOrEmpty(permissionName))
            {
                var elements = permissionName.Split(new[] { '/' });
                var wkParameters = elements.Where(p => p != "*");
                var wkPermissionGranularity = elements.Count(p => p == "*");
                var wkParametersCount = wkParameters.Count();
                if (wkParameters.Any())
                {
                    string authorization = string.Empty;
                    switch (wkPermissionGranularity)
                    {
                        case 0:
                            switch (wkParametersCount)
                            {
                                case 1:
                                    authorization = wkParameters.FirstOrDefault();
                                    break;

                                default:
                                    isGranted = false;
                                    break;
                            }
                            // Example: CheckModuleGrant("Billing") passes "billing", which is
                            // compared with each ModuleGrants entry lowercased.
                            isGranted = permission.ModuleGrants.Any(p => p.ToLower() == authorization);
                            break;

                        case 1:
                            switch (wkParametersCount)
                            {
                                case 1:
                                    authorization = wkParameters.FirstOrDefault();
                                    break;

                                case 2:
                                    authorization = wkParameters.ElementAt(0) + "/" + wkParameters.ElementAt(1);
                                    break;

                                default:
                                    isGranted = false;
                                    break;
                            }
                            // Object-type grants are lowercased before comparing, so the check
                            // ignores case.
                            isGranted = permission.ObjectTypeOperationGrants.Any(p => p.ToLower() == authorization);
                            break;

                        case 3:
                            authorization = wkParameters.FirstOrDefault();
                            throw new InvalidOperationException($"Authorization Task is not managed for Outlook AddIn.");
                    }

                }
            }

            return isGranted;
        }
    }

    /// <summary>
    /// Helpers that encode the kind of grant as leading '*' segments before calling IsGranted.
    /// </summary>
    public static class PermissionCheckerExtentions
    {
        public static bool CheckModuleGrant(this IPermissionChecker permissionChecker, string moduleName, WKPermission permission)
        {
            return permissionChecker.IsGranted(moduleName, permission);
        }

        public static bool CheckOperationGrant(this IPermissionChecker permissionChecker, string objectTypeName, string operationName, WKPermission permission)
        {
            return permissionChecker.IsGranted("*/" + objectTypeName + "/" + operationName, permission);
        }

        public static bool CheckObjectTypeGrant(this IPermissionChecker permissionChecker, string objectTypeName, WKPermission permission)
        {
            return permissionChecker.IsGranted("*/" + objectTypeName, permission);
        }

        public static bool CheckTaskGrant(this IPermissionChecker permissionChecker, string taskName, WKPermission permission)
        {
            return permissionChecker.IsGranted("*/*/*/" + taskName, permission);
        }
    }
}
