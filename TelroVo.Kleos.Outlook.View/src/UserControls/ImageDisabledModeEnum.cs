/*
 * Two int-backed disabled-image modes: Ghosted 0, Grayed 1.
 */
namespace TelroVo.Kleos.Outlook.View.UserControls
{
    public enum ImageDisabledModeEnum : int
    {
        Ghosted = 0,
        Grayed = 1
    }
}
