/*
 * Checks PermissionChecker against one grant set. Module grants match in any case but only as a
 * single segment, object type and operation grants match the lowercased type or type/operation
 * path, and task grants throw.
 */
using System;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests
{
    public class PermissionCheckerTests
    {
        private readonly IPermissionChecker _checker = new PermissionChecker();
        private readonly WKPermission _permission = new WKPermission
        {
            ModuleGrants = new[] { "Documents" },
            ObjectTypeOperationGrants = new[] { "timesheet", "task/create", "Calendar/New" }
        };

        [Fact]
        public void Module_grants_ignore_case_and_need_one_segment()
        {
            Assert.True(_checker.CheckModuleGrant("DOCUMENTS", _permission));
            Assert.False(_checker.CheckModuleGrant("Agenda", _permission));
            // A two-segment path whose first segment is a granted module is refused, and so is a
            // null path.
            Assert.False(_checker.IsGranted("documents/extra", _permission));
            Assert.False(_checker.IsGranted(null, _permission));
        }

        [Fact]
        public void Object_type_and_operation_grants_compare_the_lowercased_path()
        {
            Assert.True(_checker.CheckObjectTypeGrant("TimeSheet", _permission));
            Assert.True(_checker.CheckOperationGrant("Task", "Create", _permission));
            Assert.False(_checker.CheckOperationGrant("Task", "Delete", _permission));
            // This grant entry is itself mixed case, so the match does not rely on entries being
            // stored lowercase.
            Assert.True(_checker.CheckOperationGrant("Calendar", "New", _permission));
        }

        [Fact]
        public void Task_grants_are_not_managed()
        {
            Assert.Throws<InvalidOperationException>(() => _checker.CheckTaskGrant("send", _permission));
        }
    }
}
