using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Template picker of a new mail: lists the recent templates, searches as the user types, and
    /// opens the wizard with the template picked for the case SelectedId.
    /// </summary>
    public class MailPatternViewModel : PageViewModelBase, IMailPatternViewModel
    {
        private readonly IMailPatternService _mailPatternService;

        DispatcherTimer timer;

        private IEnumerable<TemplateInfo> _templates;
        private TemplateInfo _selectedTemplate;
        private string _searchKey;

        public MailPatternViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IMailPatternService mailPatternService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _mailPatternService = mailPatternService;
        }

        public int SelectedId { get; set; }

        public string Header => LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Template_SelectATemplate/", null);

        public IEnumerable<TemplateInfo> Templates
        {
            get => _templates;
            set => SetProperty(ref _templates, value);
        }

        /// <summary>
        /// Each keystroke restarts the debounce timer, as in the case search.
        /// </summary>
        public string SearchKey
        {
            get => _searchKey;
            set
            {
                SetProperty(ref _searchKey, value);
                SetTimerInterrupts();
            }
        }

        /// <summary>
        /// Picking a template opens the wizard in place of this page, so that the wizard's Back
        /// returns to the new mail.
        /// </summary>
        public TemplateInfo SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                SetProperty(ref _selectedTemplate, value);

                if (_selectedTemplate != null)
                {
                    NavigationService.Back();
                    NavigationService.For<IWizardCreateMailViewModel>()
                        .WithParam(x => x.MailItem, MailItem)
                        .WithParam(x => x.Template, _selectedTemplate)
                        .WithParam(x => x.SelectedId, SelectedId)
                        .Navigate();
                }
            }
        }

        public override async Task OnDataLoaded()
        {
            await base.OnDataLoaded();
            Templates = await WaitAsync(() => _mailPatternService.GetRecentTemplates(Token));
        }

        /// <summary>
        /// Keys of 3 or more characters search; an empty key lists the recent templates again.
        /// </summary>
        private async Task GetTemplatesWithFilter(string searchKey)
        {
            if (searchKey.Length >= 3)
                Templates = await WaitAsync(() => _mailPatternService.GetTemplates(searchKey.Trim(' '), Token));
            else if (searchKey.Length < 1)
                Templates = await WaitAsync(() => _mailPatternService.GetRecentTemplates(Token));
        }

        private void SetTimerInterrupts()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1500);
                timer.Tick += OnTimerTick;
            }

            timer.Stop();
            timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            timer.Stop();
            timer.Tick -= OnTimerTick;
            timer = null;
            GetTemplatesWithFilter(_searchKey);
        }
    }
}
