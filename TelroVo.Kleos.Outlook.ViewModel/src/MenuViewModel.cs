/*
 * Shows a localized "filed" message for a mail item and offers commands to book an activity, add
 * an appointment, create a task or add a follow-up, each opening its page with the mail item and
 * the case ID. OnLoaded builds the case view model if none was passed, creates the page commands
 * and subscribes to broker events, and OnUnloaded removes those same subscriptions. OnDataLoaded
 * checks the mail's existing follow-ups and reads option values. Those values decide whether
 * booking is blocked by a closing date and which next-step view models to prepare; it can also
 * open the wizard directly. Creation events come back through the broker and set the confirmation
 * text, date and flags the view binds to.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{

    /// <summary>
    /// Acts as the menu page for one or several selected mails, reached with CaseVM, MailItem and
    /// MultipleMailItemSelected set as navigation parameters or filled in OnLoaded.
    /// </summary>
    public class MenuViewModel : PageViewModelBase, IMenuViewModel, IMultipleItemScenarioViewModel
    {

        #region Fields

        IStatePersister _statePersister;
        INavigationService _navigationService;
        IFolderService _folderService;
        IOptionService _optionService;
        ILocalizationService _localizationService;
        ITimesheetService _timesheetService;
        /// <summary>
        /// The three injected next-step view models are reused as instances: OnDataLoaded
        /// configures them by property assignment and hands them to the wizard.
        /// </summary>
        IBookActivityViewModel _bookActivityViewModel;
        ITaskViewModel _taskViewModel;
        IAppointmentViewModel _appointmentViewModel;
        IFollowUpService _followUpService;

        DateTime? _entityCreationDate;
        private string _entityTitleMessage;
        private bool _isEntityCreated;
        /// <summary>
        /// Set directly on the field in OnLoaded, so no change notification is raised for it there.
        /// </summary>
        private bool _isSingleMailSelected;
        /// <summary>
        /// Read by BookActivityCommand's CanExecute; starts true and only OnDataLoaded turns it
        /// off, when the closing-date option blocks booking.
        /// </summary>
        private bool _canCreateBookActivity;
        bool _isBookActivityEnabled;
        string _toolTipText;
        private string _messageFiled;
        private string _entityBookActivity;
        private string _entityAppointment;
        private string _entityTask;
        private bool _multipleEntity;
        private bool _isEntityCreatedActivity;
        private bool _isEntityCreatedTask;
        private bool _isEntityCreatedAppointment;
        private bool _enableFollowUpHasFollowUps;

        #endregion

        #region Constructors
        /// <summary>
        /// Permission patterns checked against the user's permissions in OnDataLoaded; each one
        /// gates one next-step view model.
        /// </summary>
        const string CALENDAR_AUTHORIZATION = @"*/Calendar/New";
        const string TASK_AUTHORIZATION = @"*/Task/New";
        const string TIMESHEET_AUTHORIZATION = @"*/Timesheet/New";
        
        /// <summary>
        /// Booking starts allowed, and MessageFiled gets the singular text here; OnLoaded
        /// recomputes it from the selection.
        /// </summary>
        public MenuViewModel(IMessageBroker broker ,IStatePersister statePersister, INavigationService navigationService, ILocalizationService localizationService,IFolderService folderService, 
            IEnviromentViewModel enviromentViewModel, IOptionService optionService, ITimesheetService timesheetService, IBookActivityViewModel bookActivityViewModel,
            ITaskViewModel taskViewModel, IAppointmentViewModel appointmentViewModel, IFollowUpService followUpService, object parameter):base(broker, localizationService, navigationService, enviromentViewModel, parameter)
        {
            _statePersister = statePersister;
            _navigationService = navigationService;
            _folderService = folderService;
            _localizationService = localizationService;
            _timesheetService = timesheetService;
            _optionService = optionService;
            _canCreateBookActivity = true;
            _isBookActivityEnabled = true;

            _bookActivityViewModel = bookActivityViewModel;
            _appointmentViewModel = appointmentViewModel;
            _taskViewModel = taskViewModel;
            _followUpService = followUpService;

            // NavigateBackCommand can always run, while BookActivityCommand depends on
            // _canCreateBookActivity, which is why OnDataLoaded re-raises CanExecuteChanged after
            // clearing it.
            NavigateBackCommand = new DelegateCommand(() => NavigateBack(), () => true);
            BookActivityCommand = new DelegateCommand(() => NavigateToBookActivity(), () => CanCreateBookActivity());
            MessageFiled = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/MessageFiled/", null);
        }
        #endregion

        #region properties

        public string MessageFiled
        {
            get => _messageFiled;
            set => SetProperty(ref _messageFiled, value);
        }

        /// <summary>
        /// True only after OnMultipleEntityCreator receives at least one saved entity;
        /// OnEntityCreated and OnLoaded set it back to false, so the view shows either the single
        /// confirmation or the per-type entries.
        /// </summary>
        public bool MultipleEntity
        {
            get => _multipleEntity;
            set => SetProperty(ref _multipleEntity, value);
        }
        public string? EntityBookActivity
        {
            get => _entityBookActivity;
            set => SetProperty(ref _entityBookActivity, value);
        }

        public string? EntityAppointment 
        {
            get => _entityAppointment;
            set => SetProperty(ref _entityAppointment, value); 
        }
        
        public string? EntityTask
        {
            get => _entityTask;
            set => SetProperty(ref _entityTask, value);
        }

        public bool IsEntityCreatedActivity {
            get => _isEntityCreatedActivity;
            set => SetProperty(ref _isEntityCreatedActivity, value);
        }

        public bool IsEntityCreatedTask
        {
            get => _isEntityCreatedTask;
            set => SetProperty(ref _isEntityCreatedTask, value);
        }

        public bool IsEntityCreatedAppointment
        {
            get => _isEntityCreatedAppointment;
            set => SetProperty(ref _isEntityCreatedAppointment, value);
        }
        #endregion

        #region command methods

        /// <summary>
        /// Clears IsEntityCreated so the previous confirmation is hidden, then opens the booking
        /// page with the case ID and fee and hour caps read from CaseVM, which must be set by then
        /// (OnLoaded ensures it).
        /// </summary>
        void NavigateToBookActivity()
        {
            IsEntityCreated = false;

            NavigationExstension.For<IBookActivityViewModel>(_navigationService)
                .WithParam(z => z.MailItem, MailItem)
                .WithParam(z => z.MultipleMailItemSelected, MultipleMailItemSelected)
                .WithParam(z => z.CaseVM, CaseVM)
                .WithParam(z => z.CaseID, CaseVM.ID)
                .WithParam(z => z.CapOnFees, CaseVM.CapOnFees)
                .WithParam(z => z.CapOnHours, CaseVM.CapOnHours)
                .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                .Navigate(NavigationMode.New);
        }
        bool CanCreateBookActivity() => _canCreateBookActivity;
        /// <summary>
        /// Returns to case search with FileAgain set, passing the same mail item and
        /// multi-selection so the user can file them again.
        /// </summary>
        void NavigateBack()
        {
            IsEntityCreated = false;

            NavigationExstension.For<ISearchCasesViewModel>(_navigationService)
               .WithParam(z => z.MailItem, MailItem)
               .WithParam(p => p.FileAgain, true)
               .WithParam(p => p.MultipleMailItemSelected, MultipleMailItemSelected)
               .Navigate(NavigationMode.New);
        }

        #endregion

        #region properties

        public ICaseViewModel CaseVM { get; set; }
        public bool IsAutomaticallyNextStep { get; set; }
        /// <summary>
        /// Null-conditional access gives null for a missing CaseVM, and string concatenation treats
        /// null as empty, so the result is then " - "; with Reference "A1" and Name "Lease" it is
        /// "A1 - Lease".
        /// </summary>
        public string CaseFullName 
        { 
            get => CaseVM?.Reference + " - " + CaseVM?.Name;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Stores the new selection and switches to the plural message; only when the base
        /// validation of the selection passes does it open case search with just that selection.
        /// </summary>
        private void OnMultipleMailItemSelected(MailItemInfo[] mailItemsInfo)
        {
            MultipleMailItemSelected = mailItemsInfo;
            MessageFiled = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/MessagesFiled/", null);
            if (ValidateMultipleSelection())
            {
                NavigationExstension.For<ISearchCasesViewModel>(NavigationService)
                 .WithParam(x => x.MultipleMailItemSelected, mailItemsInfo)
                 .Navigate(NavigationMode.New);
            }
        }

        #endregion

        #region Methods

        

        /// <summary>
        /// The base load runs first so MailItem and the navigation parameters are available.
        /// Without a CaseVM parameter, one is built from MailItem.AdditionalInfo, so both must be
        /// non-null on that path.
        /// </summary>
        public override async Task OnLoaded()
        {
            await base.OnLoaded();

            if (CaseVM == null)
            {
                CaseVM = new CaseViewModel(null, MailItem.AdditionalInfo.CaseDTO, MailItem.AdditionalInfo.FolderDTO, false,  LocalizationService, MessageBroker);
            }
            _isSingleMailSelected = MultipleMailItemSelected == null;
            // Commands other than navigate-back and booking are created here rather than in the
            // constructor, after CaseVM is known.
            AddAppointmentCommand = new DelegateCommand(() => OnAddAppointment(), () => true);
            
            NewTaskCommand = new DelegateCommand(() => OnNewTask(), () => true);
            
            AddFollowUpCommand = new DelegateCommand(() => OnAddFollowUp(), () => true);
            
            // Each subscription here is matched by an UnSubscribe with the same handler in
            // OnUnloaded; adding an event means adding it in both places.
            MessageBroker.Subscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);

            MessageBroker.Subscribe<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(OnAppointmentCreated);

            MessageBroker.Subscribe<TaskCreatedEvent, TaskCreatedEventArgs>(OnTaskCreated);
            
            MessageBroker.Subscribe<ActivityBookedEvent, ActivityBookedEventArgs>(OnActivityBooked);

            MessageBroker.Subscribe<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(OnFollowUpCreated);

            MessageBroker.Subscribe<MultipleEntityEvent, MultipleEntityEventArgs>(OnMultipleEntityCreator);
            
            // The plural text is used only for more than one selected mail: a null selection or an
            // array of length 1 uses "MessageFiled", an array of 3 uses "MessagesFiled".
            var msgFiled = MultipleMailItemSelected !=null && MultipleMailItemSelected.Length > 1 ? "MessagesFiled" : "MessageFiled";
            MessageFiled = LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/" + msgFiled + "/", null);

            MultipleEntity = false;
        }

        /// <summary>
        /// The busy flag is published first and cleared in finally, so the indicator is turned off
        /// even when the follow-up query or the option lookup throws.
        /// </summary>
        public override async Task OnDataLoaded()
        {
            try
            {
                
                MessageBroker.Publish<BusyEvent, bool>(true);

                // When NotCheckFollowUp is false the service is queried and the follow-up button
                // stays enabled only if the mail has no follow-ups yet; otherwise it is enabled
                // without a query.
                if (MailItem.NotCheckFollowUp is false)
                    EnableFollowUpHasFollowUps = !await checkAlreadyFollowUps(MailItem.DocumentId);
                else
                    EnableFollowUpHasFollowUps = true;

                await base.OnDataLoaded();

                string? defaultTSEmail, defaultEventEmail, defaultTaskEmail;

                // New mail and imported mail read separate option keys for the three next steps; a
                // null MailItem takes the import keys.
                if (MailItem != null && MailItem.IsNewMail)
                {
                    defaultTSEmail = "KeyDefaultTSEmail";
                    defaultEventEmail = "KeyDefaultEventEmail";
                    defaultTaskEmail = "KeyDefaultTaskEmail";
                }
                else
                {
                    defaultTSEmail = "KeyDefaultTSEmailImport";
                    defaultEventEmail = "KeyDefaultEventEmailImport";
                    defaultTaskEmail = "KeyDefaultTaskEmailImport";
                }

                // One call fetches all five keys, and the dictionary is then read by those same
                // keys below.
                var options = await this.WaitAsync(() => _optionService.GetOptionsValueByKeys(
                    new List<string> { "KeyDefaultClosingDateActivity", "KeyEnableClosingDateActivity", defaultTSEmail, defaultEventEmail, defaultTaskEmail },Token));

                if (!String.IsNullOrEmpty(options[("KeyEnableClosingDateActivity")]))
                {
                    // Convert.ToBoolean accepts "True"/"False" in any case; other non-empty text
                    // throws FormatException, which ends the load with the busy flag cleared by
                    // finally.
                    if (Convert.ToBoolean(options[("KeyEnableClosingDateActivity")]) && !String.IsNullOrEmpty(options[("KeyDefaultClosingDateActivity")]))
                    {
                        DateTime remoteDate = default(DateTime);
                        // The option is expected as two-digit day, two-digit month and four-digit
                        // year with no separators; if parsing fails, remoteDate stays
                        // DateTime.MinValue, which is before today, so booking stays allowed.
                        DateTime.TryParseExact(options["KeyDefaultClosingDateActivity"], "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out remoteDate);

                        // Booking is blocked while the closing date is today or later; the
                        // tooltip tells why and the command's CanExecute is re-raised.
                        if (remoteDate.Date >= DateTime.Today)
                        {
                            _canCreateBookActivity = false;
                            // In the "dd/MM/yyyy" format the slash is the current culture's date
                            // separator, so the shown date follows the user's culture.
                            ToolTipText = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/TooltipBookActivity/") + " " + remoteDate.Date.ToString("dd/MM/yyyy");
                            BookActivityCommand.RaiseCanExecuteChanged();
                        }
                    }
                }

                // Steps are collected in the order booking, appointment, task; a step is added
                // only when its option value is non-empty and the user holds the matching
                // permission.
                IList<IViewModel> viewModels = new List<IViewModel>();

                string? tsEmail = options[defaultTSEmail], eventEmail = options[defaultEventEmail], taskEmail = options[defaultTaskEmail];

                LoginPersisterState info = EnvironmentVM.GetUserInfo();
                PermissionChecker checker = new PermissionChecker();

                // The closing-date block does not stop the booking view model from being added
                // here; it only disables this page's booking command.
                if (!string.IsNullOrEmpty(tsEmail) && checker.IsGranted(TIMESHEET_AUTHORIZATION, info.User.Permissions))
                {
                    // The view model shares this page's Dispatcher and takes its case, mail and
                    // caps directly, since the wizard receives the instance rather than navigating
                    // to it.
                    _bookActivityViewModel.Dispatcher = Dispatcher;
                    _bookActivityViewModel.CaseID = CaseVM.ID;
                    _bookActivityViewModel.MailItem = MailItem;
                    _bookActivityViewModel.CapOnFees = CaseVM.CapOnFees;
                    _bookActivityViewModel.CapOnHours = CaseVM.CapOnHours;
                    viewModels.Add(_bookActivityViewModel);
                }

                if (!String.IsNullOrEmpty(eventEmail) && checker.IsGranted(CALENDAR_AUTHORIZATION, info.User.Permissions))
                {
                    _appointmentViewModel.Dispatcher = Dispatcher;
                    _appointmentViewModel.CaseID = CaseVM.ID;
                    _appointmentViewModel.MailItem = MailItem;
                    viewModels.Add(_appointmentViewModel);
                }

                if (!String.IsNullOrEmpty(taskEmail) && checker.IsGranted(TASK_AUTHORIZATION, info.User.Permissions))
                {
                    // Only the task step also receives the multi-selection; the appointment and
                    // booking steps get only the single MailItem.
                    _taskViewModel.Dispatcher = Dispatcher;
                    _taskViewModel.MailItem = MailItem;
                    _taskViewModel.MultipleMailItemSelected = MultipleMailItemSelected;
                    _taskViewModel.CaseID = CaseVM.ID;
                    viewModels.Add(_taskViewModel);
                }

                // The wizard opens automatically only when IsAutomaticallyNextStep is set and at
                // least one step qualified; otherwise the page stays as the menu.
                if (viewModels.Count > 0 && IsAutomaticallyNextStep)
                {
                    NavigationExstension.For<IWizardNextStepsViewModel>(NavigationService)
                    .WithParam(x=>x.ViewModels, viewModels)
                    .WithParam(x => x.MailItem, MailItem)
                    .Navigate(NavigationMode.New);
                }
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        /// <summary>
        /// Removes the six subscriptions made in OnLoaded using the same handler references, so
        /// broker events raised after leaving no longer update this instance.
        /// </summary>
        public override async Task OnUnloaded()
        {
            await base.OnUnloaded();

            MessageBroker.UnSubscribe<MultipleMailItemSelectedEvent, MailItemInfo[]>(OnMultipleMailItemSelected);

            MessageBroker.UnSubscribe<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(OnAppointmentCreated);

            MessageBroker.UnSubscribe<TaskCreatedEvent, TaskCreatedEventArgs>(OnTaskCreated);

            MessageBroker.UnSubscribe<ActivityBookedEvent, ActivityBookedEventArgs>(OnActivityBooked);

            MessageBroker.UnSubscribe<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(OnFollowUpCreated);

            MessageBroker.UnSubscribe<MultipleEntityEvent, MultipleEntityEventArgs>(OnMultipleEntityCreator);
        }
        /// <summary>
        /// A new mail item discards the previous multi-selection, raises its change explicitly, and
        /// sends the user to the scenario choice page with NavigationMode.ChangeClean.
        /// </summary>
        protected override void MailItemChanged()
        {
            MultipleMailItemSelected = null;
            RaisePropertyChanged(nameof(MultipleMailItemSelected));
            NavigationExstension.For<IChoiceScenarioViewModel>(NavigationService)
                .WithParam(z => z.MailItem, MailItem)
                .Navigate(NavigationMode.ChangeClean);


        }

        public bool IsSingleMailSelected { get => _isSingleMailSelected; set => SetProperty(ref _isSingleMailSelected, value); }

        public DateTime? EntityCreationDate
        {
            get => _entityCreationDate;
            set
            {
                // EntityCreationDateString has no setter, so its change is raised here whenever
                // the date changes.
                SetProperty(ref _entityCreationDate, value);
                RaisePropertyChanged(nameof(EntityCreationDateString));
            }
        }
        public string EntityCreationDateString
        {
            get
            {
                string date = String.Empty;
                if (EntityCreationDate.HasValue)
                    date = EntityCreationDate.GetValueOrDefault().ToString("ddd, dd/MM/yyyy HH:mm:ss tt");
                return date;
            }
            
        }

        /// <summary>
        /// EnableFollowUpButton is checked first, so its tooltip wins over the already-exists one;
        /// null means the button is enabled and no tooltip shows. Setting EnableFollowUpButton
        /// raises no notification, so the view sees its effect when EnableFollowUpHasFollowUps is
        /// next set.
        /// </summary>
        public string? ToolTipDisableFollowUp
        {
            get
            {
                if(!EnableFollowUpButton)
                    return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/ToolTipDisableFollowUp/");
                 else if(!EnableFollowUpHasFollowUps)
                    return _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/ToolTipDisableFollowUpAlreadyExists/");
                else
                    return null;
            }
        }

        public string? EntityTitleMessage
        {
            get => _entityTitleMessage;
            set => SetProperty(ref _entityTitleMessage, value);
        }

        public bool IsEntityCreated
        {
            get => _isEntityCreated;
            set => SetProperty(ref _isEntityCreated, value);
        }

        public string? ToolTipText 
        {
            get => _toolTipText;
            set => SetProperty(ref _toolTipText, value);
        }

        public bool IsBookActivityEnabled 
        {
            get => _isBookActivityEnabled;
            set => SetProperty(ref _isBookActivityEnabled, value);
        }

        #region ICommand
        public DelegateCommand NavigateCommand { get; private set; }
        public DelegateCommand NavigateBackCommand { get; private set; }
        public DelegateCommand AddAppointmentCommand { get; private set; }
        public DelegateCommand NewTaskCommand { get; private set; }
        public DelegateCommand AddFollowUpCommand { get; private set; }
        public DelegateCommand BookActivityCommand { get; private set; }
        
        public bool EnableFollowUpButton { get; set; }

        /// <summary>
        /// Raises a change for EnableFollowUpButtonFinal, which the combined enabled state is
        /// bound to, and for the disabled-reason tooltip.
        /// </summary>
        public bool EnableFollowUpHasFollowUps
        {
            get => _enableFollowUpHasFollowUps;
            set
            {
                // Assigned without an equality check, so both dependent notifications fire on
                // every set, even with an unchanged value.
                _enableFollowUpHasFollowUps = value;
                RaisePropertyChanged(nameof(EnableFollowUpButtonFinal));
                RaisePropertyChanged(nameof(ToolTipDisableFollowUp));
            }
        }
        public bool EnableFollowUpButtonFinal
        {
            // Enabled only when both hold: the button is allowed and the mail has no follow-ups,
            // e.g. true and false gives false.
            get => EnableFollowUpButton && EnableFollowUpHasFollowUps;
        }
        #endregion
        #endregion


        #region private methods
        /// <summary>
        /// Returns true when the service reports at least one follow-up for the document; a null
        /// result counts as none. Afterwards, if the service supports caching, it asks the service
        /// to drop its cached "GetDocumentFollowUps" entry, so the next check queries the service
        /// again.
        /// </summary>
        private async Task<bool> checkAlreadyFollowUps(int docId)
        {
            var followUps = await _followUpService.GetDocumentFollowUps(docId, Token);

            var hasFollowUps = (followUps != null ? followUps.Count() : 0) > 0;

            ICacheAbleService cacheAccessor = _followUpService as ICacheAbleService;
            if (cacheAccessor != null)
            {
                cacheAccessor.RemoveEntryFromCache("GetDocumentFollowUps");
            }
            return hasFollowUps;
        }

        /// <summary>
        /// Like the other entry commands, hides the last confirmation before navigating; the
        /// appointment page gets the mail item, case ID and detached-window flag.
        /// </summary>
        void OnAddAppointment()
        {
            IsEntityCreated = false;

            NavigationExstension.For<IAppointmentViewModel>(NavigationService)
                .WithParam(x => x.MailItem, MailItem)
                .WithParam(x => x.CaseID, CaseVM.ID)
                .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                .Navigate(NavigationMode.New);
        }

        /// <summary>
        /// The task page also gets the multi-selection so a task can cover several mails.
        /// </summary>
        void OnNewTask()
        {
            IsEntityCreated = false;

            NavigationExstension.For<ITaskViewModel>(NavigationService)
                .WithParam(x => x.MailItem, MailItem)
                .WithParam(p => p.MultipleMailItemSelected, MultipleMailItemSelected)
                .WithParam(z => z.CaseID, CaseVM.ID)
                .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                .Navigate(NavigationMode.New);
        }


        /// <summary>
        /// The follow-up page receives no case ID, only the mail item and window flag.
        /// </summary>
        void OnAddFollowUp()
        {
            IsEntityCreated = false;

            NavigationExstension.For<IFollowUpViewModel>(NavigationService)
                .WithParam(x => x.MailItem, MailItem)
                .WithParam(x => x.IsDetachedWindow, IsDetachedWindow)
                .Navigate(NavigationMode.New);
        }


        /// <summary>
        /// The three creation handlers differ only in the resource key for the confirmation title
        /// passed to OnEntityCreated.
        /// </summary>
        void OnAppointmentCreated(AppointmentCreatedEventArgs appointmentCreatedEventArgs)
           => OnEntityCreated(appointmentCreatedEventArgs, "Resources/Kleos.Outlook.AddIn/AppointmentAdded/");

        void OnTaskCreated(TaskCreatedEventArgs taskCreatedEventArgs)
            => OnEntityCreated(taskCreatedEventArgs, "Resources/Kleos.Outlook.AddIn/TaskAdded/");

        void OnActivityBooked(ActivityBookedEventArgs activityBookedEventArgs)
            =>OnEntityCreated(activityBookedEventArgs, "Resources/Kleos.Outlook.AddIn/ActivityBooked/");

        /// <summary>
        /// A follow-up now exists, so the button is disabled at once, and NotCheckFollowUp is
        /// cleared so a later OnDataLoaded queries the service again instead of enabling the button
        /// unconditionally.
        /// </summary>
        void OnFollowUpCreated(FollowUpCreatedEventArgs followUpCreatedEventArgs)
        {
            MailItem.NotCheckFollowUp = false;
            EnableFollowUpHasFollowUps = false;
            OnEntityCreated(followUpCreatedEventArgs, "Resources/Kleos.Outlook.AddIn/FollowUpCreated/");
        }

        /// <summary>
        /// Hides the single confirmation and, for each saved entity keyed by view model type name,
        /// sets that type's text and flag. With {"TaskViewModel": true, "AppointmentViewModel":
        /// false}, both texts are set, IsEntityCreatedTask becomes true and
        /// IsEntityCreatedAppointment false. Unknown keys are ignored, and an empty dictionary
        /// leaves MultipleEntity unchanged.
        /// </summary>
        void OnMultipleEntityCreator( MultipleEntityEventArgs multipleEntityEvent) 
        {
            IsEntityCreated = false;
            if(multipleEntityEvent.SavedEntity.Count > 0)
            {
                MultipleEntity = true;
                foreach (var savedEntity in multipleEntityEvent.SavedEntity)
                {
                    switch (savedEntity.Key)
                    {
                        case "AppointmentViewModel":
                            EntityAppointment = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/AppointmentAdded/");
                            IsEntityCreatedAppointment = savedEntity.Value;
                            break;
                        case "TaskViewModel":
                            IsEntityCreatedTask = savedEntity.Value;
                            EntityTask = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/TaskAdded/");
                            break;
                        case "BookActivityViewModel":
                            IsEntityCreatedActivity = savedEntity.Value;
                            EntityBookActivity = _localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/ActivityBooked/");
                            break;
                        default:
                            break;
                    }

                }
            }

        }
        /// <summary>
        /// Sets the localized title and the event's creation time, which may be null and then
        /// clears the shown date. It then shows the single confirmation and turns off the per-type
        /// view, the reverse of OnMultipleEntityCreator.
        /// </summary>
        void OnEntityCreated(CreatedEntityEventArgs createdEntityEventArgs, string titleMessageLocalization)
        {
            EntityTitleMessage = _localizationService.LocalizedString(titleMessageLocalization);
            if (createdEntityEventArgs.CreationTime != null)
            {
                EntityCreationDate = createdEntityEventArgs.CreationTime;
            }
            else
            {
                EntityCreationDate = null;
            }            
            IsEntityCreated = true;
            MultipleEntity = false;
        }

        #endregion
    }
}
