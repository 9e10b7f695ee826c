/*
 * Int-backed enums for three time formats and time-versus-duration control kinds.
 */
namespace TelroVo.Kleos.Outlook.View.Controls
{
    public enum TimeTypeEnum : int
    {
        TwentyFourHours = 0,
        TwelveHours = 1,
        DecimalHours = 2,
    }

    public enum TimeControlTypeEnum : int
    {
        Time = 0,
        Duration = 1

    }
}
