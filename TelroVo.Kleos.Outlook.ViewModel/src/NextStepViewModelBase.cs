using System;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Base of the pages the menu of a filed mail opens (booking, appointment, task, follow-up, the
    /// next-steps wizard): the way back to that menu, which tells what was saved.
    /// </summary>
    public abstract class NextStepViewModelBase : PageViewModelBase
    {
        /// <summary>
        /// The menu hears the entity events only while its view is loaded (it subscribes in OnLoaded),
        /// so they are published this long after the menu is shown, as WizardCreateMailViewModel does.
        /// </summary>
        const int MENU_LOADED_DELAY = 1000;

        protected NextStepViewModelBase(IMessageBroker messageBroker, ILocalizationService localizationService,
            INavigationService navigationService, IEnviromentViewModel environmentVM)
            : base(messageBroker, localizationService, navigationService, environmentVM)
        {
        }

        /// <summary>
        /// Ends the page. As a step of the next-steps wizard, which set Action, the outcome goes to the
        /// wizard; on its own the page goes back to the menu, and publish runs there when it saved.
        /// </summary>
        protected Task Finish(bool saved, Action publish)
        {
            if (Action != null)
            {
                Action(saved);
                return Task.CompletedTask;
            }
            return ReturnToMenu(saved ? publish : null);
        }

        /// <summary>
        /// The menu is opened again on the mail; with no case view model given it builds one from
        /// MailItem.AdditionalInfo, the case the mail was filed in.
        /// </summary>
        protected async Task ReturnToMenu(Action publish)
        {
            NavigationService.For<IMenuViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .WithParam(x => x.MultipleMailItemSelected, MultipleMailItemSelected)
                .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                .Navigate(NavigationMode.New);

            if (publish == null)
                return;
            await Task.Delay(MENU_LOADED_DELAY);
            publish();
        }

        /// <summary>
        /// What is being added belongs to the mail that was selected: another mail goes back to the
        /// start page, as the menu does. A wizard step leaves this to the wizard.
        /// </summary>
        protected override void MailItemChanged()
        {
            if (Action != null)
                return;
            NavigationService.For<IChoiceScenarioViewModel>()
                .WithParam(x => x.MailItem, MailItem)
                .Navigate(NavigationMode.ChangeClean);
        }
    }
}
