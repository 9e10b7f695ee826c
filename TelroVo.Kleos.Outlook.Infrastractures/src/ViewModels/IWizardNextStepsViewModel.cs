/*
 * Wizard holding a settable list of step view models and exposing the current step read-only.
 */
using System;
using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IWizardNextStepsViewModel : IViewModel, IDisposable
    {
        IViewModel  CurrentStep { get; }
        IList<IViewModel> ViewModels { get; set; }
    }
}
