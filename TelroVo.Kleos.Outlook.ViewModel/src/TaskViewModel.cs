/*
 * Creates one task per mail: the mails of the multiple selection when there is one, else the
 * single MailItem. Each task uses the type, state, owner, subject, description and due date picked
 * on the page, and the tasks are sent one after another through the activity service. OnDataLoaded
 * fills the pick lists and their defaults from that service. SaveCommand is enabled once a type is
 * chosen and the subject is not blank. After every task is created, Finish hands the outcome to a
 * wizard or returns to the menu, which then gets a MultipleEntityEvent or a TaskCreatedEvent.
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
    /// Creates a task on the case for the filed mail, or one for each mail of a multiple selection.
    /// </summary>
    public class TaskViewModel : NextStepViewModelBase, ITaskViewModel
    {
        private IActivityService _activityService;

        private IList<ActivityTypeItem> _taskTypes;
        private ActivityTypeItem _selectedTaskType;
        private IList<TaskState> _taskStates;
        private TaskState _selectedTaskState;
        private IList<OfficeMemberInfo> _owners;
        private OfficeMemberInfo _selectedOwner;
        private string _subject;
        private string _description;
        private DateTime? _dueDate;

        public TaskViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IActivityService activityService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _activityService = activityService;

            // CanCreateTask is checked again only when SelectedTaskType or Subject raises
            // RaiseCanExecuteChanged; the other fields never gate saving.
            SaveCommand = new DelegateCommand(async () => await CreateTask(), CanCreateTask);
            // Cancel reports nothing saved: a wizard step gets false, and on its own the page
            // returns to the menu with nothing published.
            CancelCommand = new DelegateCommand(async () => await Finish(false, null));
        }

        #region properties

        /// <summary>
        /// Not set on this page; whatever value it holds when CreateTask runs goes into every task.
        /// </summary>
        public int CaseID { get; set; }

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public IList<ActivityTypeItem> TaskTypes
        {
            get => _taskTypes;
            set => SetProperty(ref _taskTypes, value);
        }

        public ActivityTypeItem SelectedTaskType
        {
            get => _selectedTaskType;
            set
            {
                SetProperty(ref _selectedTaskType, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public IList<TaskState> TaskStates
        {
            get => _taskStates;
            set => SetProperty(ref _taskStates, value);
        }

        /// <summary>
        /// Starts at the first state.
        /// </summary>
        public TaskState SelectedTaskState
        {
            get => _selectedTaskState;
            set => SetProperty(ref _selectedTaskState, value);
        }

        public IList<OfficeMemberInfo> Owners
        {
            get => _owners;
            set => SetProperty(ref _owners, value);
        }

        /// <summary>
        /// None gives the task to the signed-in user.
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

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public DateTime? DueDate
        {
            get => _dueDate;
            set => SetProperty(ref _dueDate, value);
        }

        #endregion

        #region Methods

        public override async Task OnDataLoaded()
        {
            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                await base.OnDataLoaded();

                // The mail subject is used only when no subject is set yet, so a subject given
                // earlier survives a reload.
                if (string.IsNullOrEmpty(Subject))
                    Subject = MailItem?.Subject;

                // WaitAsync returns null on failure, so the ?. chains leave the list and its
                // selection null instead of throwing, while the error banner shows the failure.
                var types = await WaitAsync(() => _activityService.GetTaskTypes(Token));
                TaskTypes = types?.Items;
                // The default is the type whose ID matches DefaultID in the same response. When
                // nothing matches, no type is selected and Save stays disabled.
                SelectedTaskType = TaskTypes?.FirstOrDefault(t => t.ID == types.DefaultID);

                TaskStates = (await WaitAsync(() => _activityService.GetTaskStates(Token)))?.ToList();
                SelectedTaskState = TaskStates?.FirstOrDefault();

                var owners = await WaitAsync(() => _activityService.GetActivityOwners(Token));
                Owners = owners?.Items;
                // No matching default leaves SelectedOwner null, which CreateTask sends as owner
                // 0.
                SelectedOwner = Owners?.FirstOrDefault(o => o.ID == owners.DefaultID);
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        bool CanCreateTask() => SelectedTaskType != null && !string.IsNullOrWhiteSpace(Subject);

        /// <summary>
        /// A failed call shows the error banner; it stops the creation and the page stays.
        /// </summary>
        async Task CreateTask()
        {
            // The selection wins over MailItem. For example, three selected mails give three
            // TaskData that share every field except DocumentID.
            var mails = MultipleMailItemSelected ?? new[] { MailItem };
            var tasks = mails.Select(m => new TaskData
            {
                CaseID = CaseID,
                DocumentID = m.DocumentId,
                TaskTypeID = SelectedTaskType.ID,
                TaskStateID = SelectedTaskState?.ID ?? 0,
                OwnerID = SelectedOwner?.ID ?? 0,
                Subject = Subject,
                Description = Description,
                DueDate = DueDate,
            }).ToList();

            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                foreach (var task in tasks)
                {
                    // A failure comes back as false and stops the loop at that task. Tasks already
                    // created remain, and the method returns before Finish, so the page stays. If
                    // the second of three fails, the first exists and the third is never sent.
                    if (!await WaitAsync(() => _activityService.CreateTask(task, Token)))
                        return;
                }
            }
            finally
            {
                // The busy flag is cleared even on the early return, because that return passes
                // through finally.
                MessageBroker.Publish<BusyEvent, bool>(false);
            }

            // The time is taken before navigating, because the publish action runs only after the
            // menu delay. CreationTime is therefore the moment of saving, not of publishing.
            var createdAt = DateTime.Now;
            await Finish(true, () =>
            {
                if (MultipleMailItemSelected != null)
                    MessageBroker.Publish<MultipleEntityEvent, MultipleEntityEventArgs>(
                        new MultipleEntityEventArgs { SavedEntity = { [nameof(TaskViewModel)] = true } });
                else
                    MessageBroker.Publish<TaskCreatedEvent, TaskCreatedEventArgs>(new TaskCreatedEventArgs { CreationTime = createdAt });
            });
        }

        #endregion
    }
}
