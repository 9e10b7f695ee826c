/*
 * Builds a mail from a template through repeated exchanges with the mail pattern service.
 * OnDataLoaded compiles the chosen template, identified by Template.Id and SelectedId, and
 * ElaborateAnswer decides what to do with the result. When the service still needs input, its
 * requests are wrapped as RequestInfoViewModel items for the user to fill in. OkCommand sends the
 * answers back through the other CompileDocument overload, and that result goes through
 * ElaborateAnswer again. A successful finished build goes back and publishes BuildCompletedEvent.
 * A failed finished build, or an InfrastracturesException reaching HandleException, shows the
 * build-failed message and goes back.
 */
using Prism.Commands;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class WizardCreateMailViewModel : PageViewModelBase, IWizardCreateMailViewModel
    {
        private IStatePersister _statePersister;
        private INavigationService _navigationService;
        private ILocalizationService _localizationService;
        private IMessageBroker _broker;
        private IMailPatternService _mailPatternService;
        /// <summary>
        /// Read by the guard in RegisterAnswer and exposed through RequestsInfoViewModel.
        /// ElaborateAnswer replaces the whole list each time the service returns new requests.
        /// </summary>
        private IList<RequestInfoViewModel> _requestInfoViewModel;
        /// <summary>
        /// Holds the latest compile result. RegisterAnswer writes the user's answers into it before
        /// sending it back to the service.
        /// </summary>
        private MailItemWizardInfo _mailItemTemplateInfo;

        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand OkCommand { get; private set; }
        public MailItemWizardInfo MailItemTemplateInfo
        {
            get => _mailItemTemplateInfo;
            set => SetProperty(ref _mailItemTemplateInfo, value);
        }
        public IList<RequestInfoViewModel> RequestsInfoViewModel
        {
            get => _requestInfoViewModel;
            set => SetProperty(ref _requestInfoViewModel, value);
        }
        public TemplateInfo Template { get; set; }
        public int SelectedId { get; set; }

        public WizardCreateMailViewModel(IMessageBroker broker, IStatePersister statePersister,
            IMailPatternService mailPatternService, INavigationService navigationService, ILocalizationService localizationService, IEnviromentViewModel enviromentViewModel) : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _statePersister = statePersister;
            _navigationService = navigationService;
            _localizationService = localizationService;
            _broker = broker;
            _mailPatternService = mailPatternService;
            CancelCommand = new DelegateCommand(BackToNewMail);
            // DelegateCommand takes a plain Action here, so executing the command does not wait
            // for RegisterAnswer to finish.
            OkCommand = new DelegateCommand(async () => await RegisterAnswer());
        }

        private async Task RegisterAnswer()
        {
            // Answers are sent only when the first request's CheckedNumber is true. Otherwise,
            // or while there is no request yet, pressing Ok does nothing.
            if (_requestInfoViewModel?.FirstOrDefault()?.CheckedNumber == true)
            {
                // GetInnerObject unwraps each item, so the service gets the request objects rather
                // than their view models.
                _mailItemTemplateInfo.TemplateInfoRequests = RequestsInfoViewModel.Select(x => x.GetInnerObject());
                // The new result replaces the previous one, so ElaborateAnswer only sees the
                // latest state.
                MailItemTemplateInfo = await WaitAsync(() => _mailPatternService.CompileDocument(MailItemTemplateInfo, Token));
                ElaborateAnswer();
            }
        }

        private async Task ElaborateAnswer()
        {
            if (MailItemTemplateInfo != null)
            {
                // The outcome depends on two flags. Succeded and Terminated both true means
                // success. Terminated without Succeded means failure. Not terminated but with
                // requests means more input is needed. If the build is not terminated and has no
                // requests, nothing changes and the page stays open.
                if (MailItemTemplateInfo.Succeded && MailItemTemplateInfo.Terminated)
                {
                    _navigationService.Back();
                    await Task.Delay(1000); // Waiting that solve a problem of costume pane
                    MessageBroker.Publish<Events.BuildCompletedEvent, Events.BuildCompletedEventArgs>(new Events.BuildCompletedEventArgs { MailItemInfo = MailItemTemplateInfo });
                }
                else if (!MailItemTemplateInfo.Succeded && MailItemTemplateInfo.Terminated )
                {
                    ShowErrorMessage();
                }
                else if (MailItemTemplateInfo.TemplateInfoRequests != null)
                {
                    // Every new item gets this same "format not valid" text as its error.
                    string error = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Format_NotValid/", null);
                    RequestsInfoViewModel = MailItemTemplateInfo.TemplateInfoRequests.Select(x => new RequestInfoViewModel(x, error)).ToList();
                    // If at least one request is a FILE input, every item's Error is replaced with
                    // the content tooltip text, not only the file items.
                    var fileInfos = MailItemTemplateInfo.TemplateInfoRequests.Where(x => x.InputType == InputType.FILE);
                    if (fileInfos != null && fileInfos.Count() > 0)
                    {
                        RequestsInfoViewModel.ToList().ForEach(x => x.Error = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Content_ToolTip/", null));
                    }
                }
            }
        }

        private void ShowErrorMessage()
        {
            var message = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Message_BuildFailed/", null);
            // Publishes the localized build-failed text with the generic-error status, then
            // returns to the previous page.
            MessageBroker.Publish<MessageEvent, MessageEVentPayload>(new MessageEVentPayload(message, null, Status.IsOnGenericError));
            _navigationService.Back();
            Log.Verbose("Build template failed");
        }

        private void BackToNewMail()
        {
            _navigationService.Back();
        }

        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            // Template must be set before data loads, otherwise reading Template.Id throws a
            // NullReferenceException. !Template.IsLocal means the third argument is true for a
            // template that is not local.
            MailItemTemplateInfo = await WaitAsync(() => _mailPatternService.CompileDocument(Template.Id, SelectedId, !Template.IsLocal, Token));
            ElaborateAnswer();
        }

        protected override void HandleException(Exception ex)
        {
            // Only an InfrastracturesException becomes the build-failed message and a back
            // navigation. Any other exception goes to the base handling.
            if (ex is InfrastracturesException) ShowErrorMessage();
            else base.HandleException(ex);
        }
    }
}
