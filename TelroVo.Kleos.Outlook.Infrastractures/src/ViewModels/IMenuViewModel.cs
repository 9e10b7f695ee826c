/*
 * Menu page tied to a case. It holds an entity-created message and flag, an automatic next-step
 * flag and the follow-up button state. EnableFollowUpButtonFinal and EnableFollowUpHasFollowUps
 * are read-only.
 */
using System;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IMenuViewModel : IViewModel, IDisposable, IMultipleItemScenarioViewModel
    {
        ICaseViewModel CaseVM { get; set; }
        string EntityTitleMessage { get; set; }
        bool IsEntityCreated { get; set; }
        bool IsAutomaticallyNextStep { get; set; }
        bool EnableFollowUpButton { get; set; }
        bool EnableFollowUpButtonFinal { get; }
        bool EnableFollowUpHasFollowUps { get; }
    }
}
