/*
 * Builds an appointment on a case from user input and sends it through IActivityService, linked to
 * the current mail's document. The constructor seeds a one-hour slot. OnDataLoaded fills the
 * subject from the mail, loads the appointment types with their default, and loads the office
 * members. SaveCommand is gated by CanCreateAppointment, so the setters it depends on re-query it.
 * On success Finish runs and publishes AppointmentCreatedEvent, and a busy event brackets each
 * server round trip.
 */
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
    /// Creates an appointment on the case, linked to the filed mail.
    /// </summary>
    public class AppointmentViewModel : NextStepViewModelBase, IAppointmentViewModel
    {
        private IActivityService _activityService;

        private IList<ActivityTypeItem> _appointmentTypes;
        private ActivityTypeItem _selectedAppointmentType;
        private IEnumerable<OfficeMemberInfo> _officeMembers;
        private OfficeMemberInfo _selectedOwner;
        private string _subject;
        private string _location;
        private string _description;
        private DateTime _startDate;
        private DateTime _endDate;

        public AppointmentViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IActivityService activityService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _activityService = activityService;

            // The next full hour, for one hour.
            _startDate = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
            // Example: at 14:25 the slot is today 15:00–16:00. At 23:xx, Hour + 1 is 24, so the
            // start rolls over to midnight of the next day.
            _endDate = _startDate.AddHours(1);

            // The command re-evaluates CanCreateAppointment only when RaiseCanExecuteChanged is
            // called, which is done by the setters of SelectedAppointmentType, Subject and
            // EndDate.
            SaveCommand = new DelegateCommand(async () => await CreateAppointment(), CanCreateAppointment);
            CancelCommand = new DelegateCommand(async () => await Finish(false, null));
        }

        #region properties

        public int CaseID { get; set; }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public IList<ActivityTypeItem> AppointmentTypes
        {
            get => _appointmentTypes;
            set => SetProperty(ref _appointmentTypes, value);
        }

        public ActivityTypeItem SelectedAppointmentType
        {
            get => _selectedAppointmentType;
            set
            {
                SetProperty(ref _selectedAppointmentType, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<OfficeMemberInfo> OfficeMembers
        {
            get => _officeMembers;
            set => SetProperty(ref _officeMembers, value);
        }

        /// <summary>
        /// None gives the appointment to the signed-in user.
        /// </summary>
        public OfficeMemberInfo SelectedOwner
        {
            get => _selectedOwner;
            set => SetProperty(ref _selectedOwner, value);
        }

        public string Subject
        {
            get => _subject;
            set
            {
                SetProperty(ref _subject, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// Moving the start moves the end with it, so the length is kept.
        /// </summary>
        public DateTime StartDate
        {
            get => _startDate;
            set
            {
                // The length is taken from the old values before the field changes. Example:
                // 15:00–16:00 moved to 17:30 keeps one hour, so the end becomes 18:30. Going
                // through the EndDate setter also re-queries SaveCommand.
                var length = EndDate - StartDate;
                if (SetProperty(ref _startDate, value))
                    EndDate = value + length;
            }
        }

        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                SetProperty(ref _endDate, value);
                // EndDate set on its own can fall before StartDate, and Save then disables.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Methods

        public override async Task OnDataLoaded()
        {
            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                await base.OnDataLoaded();

                // A subject the user has already typed is kept.
                if (string.IsNullOrEmpty(Subject))
                    Subject = MailItem?.Subject;

                var types = await WaitAsync(() => _activityService.GetAppointmentTypes(Token));
                AppointmentTypes = types?.Items;
                // If types is null, AppointmentTypes is null and the ?. stops before
                // types.DefaultID is read. If no type matches, the selection stays null and Save
                // stays disabled.
                SelectedAppointmentType = AppointmentTypes?.FirstOrDefault(t => t.ID == types.DefaultID);

                OfficeMembers = await WaitAsync(() => _activityService.GetOfficeMembers(Token));
            }
            finally
            {
                // The finally clears the busy state even when a load throws.
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        /// <summary>
        /// An end equal to the start is accepted, but a subject of only whitespace is not.
        /// </summary>
        bool CanCreateAppointment() => SelectedAppointmentType != null && !string.IsNullOrWhiteSpace(Subject) && EndDate >= StartDate;

        /// <summary>
        /// A failed call shows the error banner and the page stays.
        /// </summary>
        async Task CreateAppointment()
        {
            // 0 is sent when there is no mail document and when no owner is selected.
            var appointment = new AppointmentData
            {
                CaseID = CaseID,
                DocumentID = MailItem?.DocumentId ?? 0,
                AppointmentTypeID = SelectedAppointmentType.ID,
                OwnerID = SelectedOwner?.ID ?? 0,
                Subject = Subject,
                Description = Description,
                Location = Location,
                StartDate = StartDate,
                EndDate = EndDate,
            };

            bool created;
            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                created = await WaitAsync(() => _activityService.CreateAppointment(appointment, Token));
            }
            finally
            {
                // The busy state is cleared before the result is checked, so it ends whether the
                // call succeeds, fails or throws.
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
            if (!created)
                return;

            // The time is captured here, so the event carries this moment even if Finish runs its
            // callback later.
            var createdAt = DateTime.Now;
            await Finish(true, () => MessageBroker.Publish<AppointmentCreatedEvent, AppointmentCreatedEventArgs>(
                new AppointmentCreatedEventArgs { CreationTime = createdAt }));
        }

        #endregion
    }
}
