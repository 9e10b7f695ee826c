using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Appointment and task creation report success as a bool, so callers learn only whether it
    /// worked, not why it failed. Owners come in two lists: a general one and one for booking
    /// activities and follow-ups, which may differ.
    /// </summary>
    public interface IActivityService
    {
        /// <summary>
        /// Get the appointment types
        /// </summary>
        System.Threading.Tasks.Task<AppointmentTypeInfos> GetAppointmentTypes(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Create an appointment
        /// </summary>
        System.Threading.Tasks.Task<bool> CreateAppointment(AppointmentData appointment, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Create a new task
        /// </summary>
        System.Threading.Tasks.Task<bool> CreateTask(TaskData task, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get the activity owners
        /// </summary>
        System.Threading.Tasks.Task<ActivityOwnersInfos> GetActivityOwners(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get the activity owners on book Activity and FollowUps
        /// </summary>
        System.Threading.Tasks.Task<ActivityOwnersInfos> GetActivityOwnersforBookActivityandFollowUp(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Get the office members
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<OfficeMemberInfo>> GetOfficeMembers(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Get the TaskType info
        /// </summary>
        System.Threading.Tasks.Task<TaskTypeInfos> GetTaskTypes(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Get the task states
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TaskState>> GetTaskStates(System.Threading.CancellationToken cancellationToken);
    }
}
