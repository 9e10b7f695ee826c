/*
 * View model whose settable Status holds a CourtesyStatus value.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface ICourtesyViewModel : IViewModel
    {
        CourtesyStatus Status { get; set; }
    }
}
