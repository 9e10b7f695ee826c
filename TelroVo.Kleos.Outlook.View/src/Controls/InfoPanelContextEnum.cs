/*
 * Four info panel contexts as byte values numbered from zero.
 */
using System.Threading.Tasks;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    public enum InfoPanelContextEnum : byte
    {
        Activity = 0,
        Appointment = 1,
        FollowUp = 2,
        Task = 3
    }
}
