/*
 * Loads the follow-up actions and the possible owners, then creates a follow-up on the document
 * the mail was stored as, using MailItem.DocumentId. Each server call is bracketed by BusyEvent
 * true and false. Save is enabled only while an action is selected. After a successful save,
 * Finish runs with a callback that publishes FollowUpCreatedEvent carrying the creation time.
 * Cancel runs Finish with no callback, so no event is published.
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
    /// Adds a follow-up to the document the mail was filed as. Back on the menu, the follow-up button
    /// is then disabled, since the document has one.
    /// </summary>
    public class FollowUpViewModel : NextStepViewModelBase, IFollowUpViewModel
    {
        private IFollowUpService _followUpService;
        private IActivityService _activityService;

        private IList<FollowUpAction> _actions;
        private FollowUpAction _selectedAction;
        private IList<OfficeMemberInfo> _owners;
        private OfficeMemberInfo _selectedOwner;
        private DateTime? _dueDate;
        private string _note;

        public FollowUpViewModel(IMessageBroker broker, ILocalizationService localizationService, INavigationService navigationService,
            IEnviromentViewModel enviromentViewModel, IFollowUpService followUpService, IActivityService activityService)
            : base(broker, localizationService, navigationService, enviromentViewModel)
        {
            _followUpService = followUpService;
            _activityService = activityService;

            // Because the can-execute test requires an action, CreateFollowUp can read
            // SelectedAction.ID and Name without a null check.
            SaveCommand = new DelegateCommand(async () => await CreateFollowUp(), () => SelectedAction != null);
            CancelCommand = new DelegateCommand(async () => await Finish(false, null));
        }

        #region properties

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public IList<FollowUpAction> Actions
        {
            get => _actions;
            set => SetProperty(ref _actions, value);
        }

        public FollowUpAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                SetProperty(ref _selectedAction, value);
                // A DelegateCommand does not re-check CanExecute by itself, so without this call
                // the Save button would keep its old enabled state after an action is picked.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public IList<OfficeMemberInfo> Owners
        {
            get => _owners;
            set => SetProperty(ref _owners, value);
        }

        /// <summary>
        /// None gives the follow-up to the signed-in user.
        /// </summary>
        public OfficeMemberInfo SelectedOwner
        {
            get => _selectedOwner;
            set => SetProperty(ref _selectedOwner, value);
        }

        public DateTime? DueDate
        {
            get => _dueDate;
            set => SetProperty(ref _dueDate, value);
        }

        public string Note
        {
            get => _note;
            set => SetProperty(ref _note, value);
        }

        #endregion

        #region Methods

        public override async Task OnDataLoaded()
        {
            try
            {
                // Busy is published inside the try, so the finally clears it even when the base
                // load or a service call throws.
                MessageBroker.Publish<BusyEvent, bool>(true);
                await base.OnDataLoaded();

                // A null answer from the service leaves Actions null rather than an empty list.
                Actions = (await WaitAsync(() => _followUpService.GetActions(Token)))?.ToList();

                var owners = await WaitAsync(() => _activityService.GetActivityOwnersforBookActivityandFollowUp(Token));
                Owners = owners?.Items;
                // Preselects the owner whose ID equals DefaultID. If no owner matches, or the list
                // is null, SelectedOwner stays null and the follow-up is sent with OwnerID 0.
                SelectedOwner = Owners?.FirstOrDefault(o => o.ID == owners.DefaultID);
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
        }

        /// <summary>
        /// A failed call shows the error banner and the page stays.
        /// </summary>
        async Task CreateFollowUp()
        {
            var followUp = new FollowUpData
            {
                DocumentID = MailItem.DocumentId,
                ActionID = SelectedAction.ID,
                ActionName = SelectedAction.Name,
                OwnerID = SelectedOwner?.ID ?? 0,
                DueDate = DueDate,
                Note = Note,
            };

            // Declared outside the try so the busy flag is cleared before the result is checked
            // and Finish runs.
            bool created;
            try
            {
                MessageBroker.Publish<BusyEvent, bool>(true);
                created = await WaitAsync(() => _followUpService.SetFollowData(followUp, Token));
            }
            finally
            {
                MessageBroker.Publish<BusyEvent, bool>(false);
            }
            if (!created)
                return;

            // Captured as soon as the server confirms, so the event carries this moment whenever
            // Finish invokes the callback.
            var createdAt = DateTime.Now;
            await Finish(true, () => MessageBroker.Publish<FollowUpCreatedEvent, FollowUpCreatedEventArgs>(
                new FollowUpCreatedEventArgs { CreationTime = createdAt }));
        }

        #endregion
    }
}
