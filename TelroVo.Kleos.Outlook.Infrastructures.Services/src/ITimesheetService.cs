using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Call IsCapExceeded before SaveTimesheetActivity, so an entry that would exceed the threshold
    /// can be caught first. Both take the same TimesheetInfo.
    /// </summary>
    public interface ITimesheetService
    {
        /// <summary>
        /// Get the activities for the timesheet module
        /// </summary>
        System.Threading.Tasks.Task<IList<TsActivityTypeInfo>> GetTSActivityTypes(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Indicate if the ActivityTypes contain at least one activity time based or flat
        /// </summary>
        System.Threading.Tasks.Task<bool> ContainsTSActivityTypeTimeBasedOrFlat(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Save the Timesheet activity
        /// </summary>
        System.Threading.Tasks.Task<bool> SaveTimesheetActivity(TimesheetInfo activity, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// check if the new activity will exceed the timesheet's threshold
        /// </summary>
        System.Threading.Tasks.Task<bool> IsCapExceeded(TimesheetInfo activity, System.Threading.CancellationToken cancellationToken);
    }
}
