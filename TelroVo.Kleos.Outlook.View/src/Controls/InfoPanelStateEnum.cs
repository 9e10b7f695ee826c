/*
 * Two info panel outcomes as bytes: Success 0, Failed 1.
 */
namespace TelroVo.Kleos.Outlook.View.Controls
{
    public enum InfoPanelStateEnum : byte
    {
        Success = 0,
        Failed = 1
    }
}
