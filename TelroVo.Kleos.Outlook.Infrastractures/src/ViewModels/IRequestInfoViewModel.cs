/*
 * One question for the user: its text and help, the input type, whether several choices are
 * allowed, and the answer as a string.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IRequestInfoViewModel
    {
        InputType InputType { get; set; }
        string Answer { get; set; }
        bool MultiSelection { get; set; }
        string Question { get; set; }
        string Help { get; set; }
    }
}
