using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel.Events;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Books time on the case for the filed mail, or one entry for each mail of a multiple selection.
    /// When the case has a cap, the entries are first checked against it: a booking that would pass it
    /// shows the warning, and saving again books it anyway.
    /// </summary>
    public class BookActivityViewModel : NextStepViewModelBase, IBookActivityViewModel
    {
        private ITimesheetService _timesheetService;
        private IActivityService _activityService;

        private IList<TsActivityTypeInfo> _activityTypes;
        private TsActivityTypeInfo _selectedActivityType;
        private IList<OfficeMemberInfo> _owners;
        private OfficeMemberInfo _selectedOwner;
        private DateTime _date = DateTime.Today;
        private double _hours;
        private double _amount;
        private string _description;
        private bool _isAmountVisible;
        private bool _isCapExceeded;

        public BookActivityViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, ITimesheetService timesheetService, IActivityService activityService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _timesheetService = timesheetService;
            _activityService = activityService;

            SaveCommand = new DelegateCommand(async () => await BookActivity(), CanBookActivity);
            CancelCommand = new DelegateCommand(async () => await Finish(false, null));
        }

        #region properties

        public ICaseViewModel CaseVM { get; set; }
        public int CaseID { get; set; }
        public double CapOnHours { get; set; }
        public double CapOnFees { get; set; }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public IList<TsActivityTypeInfo> ActivityTypes
        {
            get => _activityTypes;
            set => SetProperty(ref _activityTypes, value);
        }

        /// <summary>
        /// A flat activity is booked by its amount, which starts at the type's fee; the others by
        /// their duration, and the server prices them.
        /// </summary>
        public TsActivityTypeInfo SelectedActivityType
        {
            get => _selectedActivityType;
            set
            {
                if (SetProperty(ref _selectedActivityType, value))
                {
                    Amount = value != null && value.IsFlat ? value.Rate : 0;
                    RaisePropertyChanged(nameof(IsFlat));
                    InputChanged();
                }
            }
        }

        public bool IsFlat => SelectedActivityType != null && SelectedActivityType.IsFlat;

        /// <summary>
        /// The amount is offered only when some activity type is time based or flat, that is when
        /// bookings carry fees at all.
        /// </summary>
        public bool IsAmountVisible
        {
            get => _isAmountVisible;
            set => SetProperty(ref _isAmountVisible, value);
        }

        public IList<OfficeMemberInfo> Owners
        {
            get => _owners;
            set => SetProperty(ref _owners, value);
        }

        /// <summary>
        /// None books for the signed-in user.
        /// </summary>
        public OfficeMemberInfo SelectedOwner
        {
            get => _selectedOwner;
            set => SetProperty(ref _selectedOwner, value);
        }

        public DateTime Date
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }

        public double Hours
        {
            get => _hours;
            set
            {
                if (SetProperty(ref _hours, value))
                    InputChanged();
            }
        }

        public double Amount
        {
            get => _amount;
            set
            {
                if (SetProperty(ref _amount, value))
                    InputChanged();
            }
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// True once the booking was found to pass the case's cap; it is cleared when the duration,
        /// amount or type changes.
        /// </summary>
        public bool IsCapExceeded
        {
            get => _isCapExceeded;
            set => SetProperty(ref _isCapExceeded, value);
        }

        public string CapExceededMessage => LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/CapExceeded/");

        #endregion

        #region Methods

        public override async Task OnDataLoaded()
        {
            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                await base.OnDataLoaded();

                if (string.IsNullOrEmpty(Description))
                    Description = MailItem?.Subject;

                ActivityTypes = await WaitAsync(() => _timesheetService.GetTSActivityTypes(Token));
                IsAmountVisible = await WaitAsync(() => _timesheetService.ContainsTSActivityTypeTimeBasedOrFlat(Token));

                var owners = await WaitAsync(() => _activityService.GetActivityOwnersforBookActivityandFollowUp(Token));
                Owners = owners?.Items;
                SelectedOwner = Owners?.FirstOrDefault(o => o.ID == owners.DefaultID);
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        bool CanBookActivity() => SelectedActivityType != null && (IsFlat || Hours > 0 || Amount > 0);

        void InputChanged()
        {
            IsCapExceeded = false;
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The cap is asked once for all the entries together, since they all go to the same case. A
        /// failed call shows the error banner; a failed save stops the booking and the page stays.
        /// </summary>
        async Task BookActivity()
        {
            var mails = MultipleMailItemSelected ?? new[] { MailItem };
            var activities = mails.Select(m => new TimesheetInfo
            {
                CaseID = CaseID,
                DocumentID = m.DocumentId,
                ActivityTypeID = SelectedActivityType.ID,
                OwnerID = SelectedOwner?.ID ?? 0,
                Date = Date,
                Hours = IsFlat ? 0 : Hours,
                Amount = Amount,
                Description = Description,
            }).ToList();

            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);

                if (!IsCapExceeded && (CapOnHours > 0 || CapOnFees > 0))
                {
                    var all = new TimesheetInfo
                    {
                        CaseID = CaseID,
                        ActivityTypeID = SelectedActivityType.ID,
                        Hours = activities.Sum(a => a.Hours),
                        Amount = activities.Sum(a => a.Amount),
                    };
                    IsCapExceeded = await WaitAsync(() => _timesheetService.IsCapExceeded(all, Token));
                    if (IsCapExceeded)
                        return;
                }

                foreach (var activity in activities)
                {
                    if (!await WaitAsync(() => _timesheetService.SaveTimesheetActivity(activity, Token)))
                        return;
                }
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }

            var bookedAt = DateTime.Now;
            await Finish(true, () =>
            {
                if (MultipleMailItemSelected != null)
                    MessageBroker.Publish<MultipleEntityEvent, MultipleEntityEventArgs>(
                        new MultipleEntityEventArgs { SavedEntity = { [nameof(BookActivityViewModel)] = true } });
                else
                    MessageBroker.Publish<ActivityBookedEvent, ActivityBookedEventArgs>(new ActivityBookedEventArgs { CreationTime = bookedAt });
            });
        }

        #endregion
    }
}
