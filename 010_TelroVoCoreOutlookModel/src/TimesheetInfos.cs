namespace TelroVo.Core.Outlook.Model
{
    // Types of the timesheet routes (ITimesheetService). None of their fields is read or set by
    // the add-in.

    /// <summary>
    /// One entry of TimesheetManager/GetTSActivityType.
    /// </summary>
    public class TsActivityTypeInfo
    {
    }

    /// <summary>
    /// Request of TimesheetManager/SaveTimesheetActivity and IsCapExceeded.
    /// </summary>
    public class TimesheetInfo
    {
    }
}
