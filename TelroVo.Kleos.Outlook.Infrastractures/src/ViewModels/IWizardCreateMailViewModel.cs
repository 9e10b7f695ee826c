/*
 * Wizard step working with a TemplateInfo and an int SelectedId, and it must be disposed.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IWizardCreateMailViewModel : IViewModel,IDisposable
    {
        TemplateInfo Template { get; set; }
        int SelectedId { get; set; }
    }
}
