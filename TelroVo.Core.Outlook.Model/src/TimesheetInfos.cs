using System;

namespace TelroVo.Core.Outlook.Model
{
    // Types of the timesheet routes (ITimesheetService).

    /// <summary>
    /// One entry of TimesheetManager/GetTSActivityType.
    /// </summary>
    public class TsActivityTypeInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsFlat { get; set; }
        public double Rate { get; set; }
    }

    /// <summary>
    /// Request of TimesheetManager/SaveTimesheetActivity and IsCapExceeded.
    /// </summary>
    public class TimesheetInfo
    {
        public int ID { get; set; }
        public int CaseID { get; set; }
        public int DocumentID { get; set; }
        public int ActivityTypeID { get; set; }
        public int OwnerID { get; set; }
        public DateTime Date { get; set; }
        public double Hours { get; set; }
        public double Amount { get; set; }
        public string Description { get; set; }
    }
}
