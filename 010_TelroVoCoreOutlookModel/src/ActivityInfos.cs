namespace TelroVo.Core.Outlook.Model
{
    // Types of the ActivitiesManager routes (IActivityService). They are only passed between the
    // server and the callers; none of their fields is read or set by the add-in.

    /// <summary>
    /// Answer of ActivitiesManager/GetAppointmentTypes.
    /// </summary>
    public class AppointmentTypeInfos
    {
    }

    /// <summary>
    /// Request of ActivitiesManager/CreateAppointment.
    /// </summary>
    public class AppointmentData
    {
    }

    /// <summary>
    /// Request of ActivitiesManager/CreateTask.
    /// </summary>
    public class TaskData
    {
    }

    /// <summary>
    /// Answer of ActivitiesManager/GetActivityOwners and GetActivityOwnersforBookActivityandFollowUp.
    /// </summary>
    public class ActivityOwnersInfos
    {
    }

    /// <summary>
    /// One entry of ActivitiesManager/GetOfficeMembers.
    /// </summary>
    public class OfficeMemberInfo
    {
    }

    /// <summary>
    /// Answer of ActivitiesManager/GetTaskTypes.
    /// </summary>
    public class TaskTypeInfos
    {
    }

    /// <summary>
    /// One entry of ActivitiesManager/GetTaskStates.
    /// </summary>
    public class TaskState
    {
    }
}
