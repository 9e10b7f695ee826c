using System;
using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    // Types of the ActivitiesManager routes (IActivityService).

    /// <summary>
    /// Answer of ActivitiesManager/GetAppointmentTypes.
    /// </summary>
    public class AppointmentTypeInfos
    {
        public IList<ActivityTypeItem> Items { get; set; }
        public int DefaultID { get; set; }
    }

    /// <summary>
    /// Request of ActivitiesManager/CreateAppointment.
    /// </summary>
    public class AppointmentData
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int AppointmentTypeID { get; set; }
        public int OwnerID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// Request of ActivitiesManager/CreateTask.
    /// </summary>
    public class TaskData
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int TaskTypeID { get; set; }
        public int TaskStateID { get; set; }
        public int OwnerID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime? DueDate { get; set; }
    }

    /// <summary>
    /// Answer of ActivitiesManager/GetActivityOwners and GetActivityOwnersforBookActivityandFollowUp.
    /// </summary>
    public class ActivityOwnersInfos
    {
        public IList<OfficeMemberInfo> Items { get; set; }
        public int DefaultID { get; set; }
    }

    /// <summary>
    /// One entry of ActivitiesManager/GetOfficeMembers.
    /// </summary>
    public class OfficeMemberInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Answer of ActivitiesManager/GetTaskTypes.
    /// </summary>
    public class TaskTypeInfos
    {
        public IList<ActivityTypeItem> Items { get; set; }
        public int DefaultID { get; set; }
    }

    /// <summary>
    /// One entry of ActivitiesManager/GetTaskStates.
    /// </summary>
    public class TaskState
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// One appointment or task type.
    /// </summary>
    public class ActivityTypeItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
