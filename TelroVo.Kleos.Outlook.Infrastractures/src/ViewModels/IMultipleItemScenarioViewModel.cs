/*
 * Pages that can also handle several selected mails share this array.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IMultipleItemScenarioViewModel
    {
        MailItemInfo[] MultipleMailItemSelected { get;set;}
    }
}
