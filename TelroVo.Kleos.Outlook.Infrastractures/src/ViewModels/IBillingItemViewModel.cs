/*
 * Billing item view model holding its BillingItemInfo and an int IdToShow.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IBillingItemViewModel
    {
        BillingItemInfo BillingItemType { get; set; }
        int IdToShow { get; set; }
    }
}
