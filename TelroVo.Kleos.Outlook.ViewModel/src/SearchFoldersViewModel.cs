/*
 * Loads the folders of a case from the folder service and lets the user search them, add a new
 * folder, drag folders under one another and pick one, which is then published while navigating
 * back. OnLoaded reads CaseVM.ID and CaseVM.FolderID, so CaseVM must be set first. It fills two
 * lists: Folders, which is what the view shows, and _originalFolders, which keeps the unfiltered
 * top-level set. OnDataLoaded then decides from an option whether new folders may be created. A
 * new folder stays in editing mode until the Enter key or a change of selection commits it through
 * CreateFolder(vm), which saves it with SaveFolder.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Prism.Commands;
using System.Windows.Input;
using System.Windows.Threading;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Commons;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The view model, which encapsulates the logic
    /// for searching and selecting the case folders.
    /// </summary>
    public class SearchFoldersViewModel : PageViewModelBase, ISearchFoldersViewModel
    {
        #region Fields

        /// <summary>
        /// The message broker.
        /// </summary>
        private IMessageBroker _messageBroker;

        /// <summary>
        /// The state persister.
        /// </summary>
        private IStatePersister _statePersister;

        /// <summary>
        /// The folder service.
        /// </summary>
        private IFolderService _folderService;

        /// <summary>
        /// The option service.
        /// </summary>
        private IOptionService _optionService;

        /// <summary>
        /// The current search text; a null or empty value shows the unfiltered list.
        /// </summary>
        private string _searchKey;

        /// <summary>
        /// The folders.
        /// </summary>
        private ObservableCollection<FolderViewModel> _folders;


        /// <summary>
        /// Master list of top-level folders that a search never replaces; top-level folders that
        /// are added or dragged away are mirrored here, so clearing a search shows them correctly.
        /// </summary>
        private ObservableCollection<FolderViewModel> _originalFolders;

        /// <summary>
        /// The folder that NavigateToFiling publishes; once a folder is set, the setter never
        /// clears it back to null.
        /// </summary>
        private FolderViewModel _selectedFolder;

        /// <summary>
        /// False from the moment a new folder is placed until CreateFolder(vm) has saved it.
        /// </summary>
        private bool _canUpdateFolder;

        /// <summary>
        /// Set in OnDataLoaded from the option service; CanCreateFolder also requires that no
        /// folder is in editing.
        /// </summary>
        private bool _canCreateNewFolder;

        /// <summary>
        /// While true, the SelectedFolder setter ignores every assignment; CreateFolder(vm) holds
        /// it across its remove, save and reinsert, so an assignment in that window neither commits
        /// the folder a second time nor changes the selection.
        /// </summary>
        private bool _skipSelectedFolderSetter = false;

        #endregion


        #region Events

        /// <summary>
        /// Is occured when the Default Folder is changed.
        /// </summary>
        public event DefaultFolderChangedEventHandler DefaultFolderChanged;

        #endregion


        /// <summary>
        /// The navigation parameter goes to the base class and is also taken as the mail item; the
        /// commands wire up folder creation, drag and drop, the return to filing and the Enter key.
        /// </summary>
        public SearchFoldersViewModel(IMessageBroker broker,
                                        IStatePersister statePersister,
                                        INavigationService navigationService,
                                        ILocalizationService localizationService,
                                        IFolderService folderService,
                                        IOptionService optionService,
                                        IEnviromentViewModel enviromentViewModel,
                                        object parameter)
            : base(broker, localizationService, navigationService, enviromentViewModel, parameter)
        {
            this._statePersister = statePersister;
            this._folderService = folderService;
            this._optionService = optionService;
            this._messageBroker = broker;

            this._canUpdateFolder = true;
            // The "as" cast leaves MailItem null when the parameter is not a MailItemInfo.
            this.MailItem = parameter as MailItemInfo;

            this._folders = new ObservableCollection<FolderViewModel>();
            this._originalFolders = new ObservableCollection<FolderViewModel>();

            // Prism re-queries CanCreateFolder only when RaiseCanExecuteChanged is called, which
            // is why the code raises it after every change to editing state or to the option.
            this.CreateFolderCommand = new DelegateCommand(() => this.CreateFolder(), () => this.CanCreateFolder());
            // DroppingFolder returns a Task that this delegate does not await.
            this.DroppingFolderCommand = new DelegateCommand<IDroppingElement>(p => DroppingFolder(p), p => true);
            this.NavigateToFilingCommand = new DelegateCommand(() => NavigateToFiling(), () => CanNavigateToFiling());
            this.KeyEnterEventCommand = new DelegateCommand<object>(OnKeyEnterInput, p => true);
        }

        /// <summary>
        /// On Return, commits the top-level folder that is in editing mode; an empty name leaves it
        /// in editing, and the commit is queued on the dispatcher rather than run inside the key
        /// handler.
        /// </summary>
        private void OnKeyEnterInput(object args)
        {
            if (args is KeyEventArgs keyArgs && keyArgs.Key == Key.Return)
            {
                // Only top-level items are searched; a placeholder is always inserted at the top
                // level.
                var editingItem = this.Folders.FirstOrDefault(x => x.IsInEditing);
                if (editingItem != null)
                {
                    if (String.IsNullOrEmpty(editingItem.Name))
                        return;

                    (((IUserInterfaceObserver)this).Dispatcher as Dispatcher)?.BeginInvoke(
                        new Action(() =>
                        {
                            this.CreateFolder(editingItem);
                        }));
                }
            }
        }

        /// <summary>
        /// Creates the folder.
        /// </summary>
        private void CreateFolder()
        {
            // Resetting EditingFolderID to 0 makes the next OnLoaded mark CaseVM.FolderID as
            // default instead of a previously edited folder.
            this.CanUpdateFolder = false;
            this.EditingFolderID = 0;

            // The placeholder DTO has a localized default name and no ID; it gets an ID only when
            // CreateFolder(vm) saves it.
            var newFolderDto = new FolderInfo()
            {
                Name = this.LocalizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/NewFolder/", null),
                IsCaseRelated = true
            };

            // Builds the multilingual name from the single localized name so it can be saved.
            newFolderDto.UnlocalizedName = this.LocalizationService.InitializeMultistring(newFolderDto.Name);

            // A null parent makes the folder top-level.
            var newFolder = new FolderViewModel(newFolderDto,
                                                null,
                                                false,
                                                LocalizationService);

            newFolder.IsInEditing = true;
            newFolder.IsDefault = false;
            newFolder.IsSelected = true;

            // The new folder goes to the top of the list in editing mode, which disables the
            // create command until it is saved. The original list gets it too, so it is still
            // there when a search is cleared.
            this.Folders.Insert(0, newFolder);
            _originalFolders.Insert(0, newFolder);
            // With an item now in editing, this lets the view disable the create command.
            this.CreateFolderCommand.RaiseCanExecuteChanged();

            // Subscribers are told the placeholder is the default folder, even though its
            // IsDefault flag is false.
            this.OnDefaultFolderChanged(new DefaultFolderChangedEventArgs(newFolder));
        }

        /// <summary>
        /// Example: the option is enabled but a placeholder is in editing, so the result is false
        /// until it is committed.
        /// </summary>
        private bool CanCreateFolder()
        {
            return !this.Folders.Any(p => p.IsInEditing) && _canCreateNewFolder;
        }

        /// <summary>
        /// Reads the "KeyCaseFoldersEnabled" option; Boolean.TryParse accepts "true" in any letter
        /// case, and a null, unparseable or "false" value yields false.
        /// </summary>
        private async Task<bool> CheckCreateFolder()
        {
            var createFolderEnabled = false;

            var valueOpt = await this.WaitAsync(() => this._optionService.GetOptionValueByKey("KeyCaseFoldersEnabled", this.Token));

            Boolean.TryParse(valueOpt, out createFolderEnabled);

            return createFolderEnabled;
        }

        public bool CanUpdateFolder
        {
            get { return _canUpdateFolder; }
            set
            {
                this.SetProperty(ref _canUpdateFolder, value, "CanUpdateFolder");
            }
        }

        /// <summary>
        /// Droppings the folder.
        /// </summary>
        /// <param name="element">The element.</param>
        private async Task DroppingFolder(IDroppingElement element)
        {
            // Folders that are not case-related cannot be moved.
            if (!(element.SourceItem as FolderViewModel).IsCaseRelated)
                return;

            var sourceItem = element.SourceItem as FolderViewModel;
            var targetItem = element.TargetItem as FolderViewModel;

            // Can't be dragged into itself or one of its own children.
            if (sourceItem.ToFlattenedStructure(null).Any(p => p != null && (p as FolderViewModel).ID == targetItem.ID))
                return;

            // It has been already dragged to this folder.
            if (sourceItem.Parent != null && (sourceItem.Parent as FolderViewModel).ID == targetItem.ID)
                return;

            // A top-level source leaves both lists; a nested source leaves both its parent view
            // model and the parent DTO, so the view tree and the DTO tree stay in step.
            if (sourceItem.Parent == null)
            {
                this.Folders.Remove(sourceItem);
                _originalFolders.Remove(sourceItem);
            }
            else
            {
                sourceItem.Parent.Children.Remove(sourceItem);

                var parentDto = (sourceItem.Parent as FolderViewModel).Dto;
                parentDto.Children.Remove(sourceItem.Dto);
            }

            // A new view model is built around the same DTO under the target; the old sourceItem
            // still points at that DTO and is used below to save it.
            var newFolder = new FolderViewModel(sourceItem.Dto,
                                            targetItem,
                                            false,
                                            LocalizationService);

            newFolder.IsDefault = sourceItem.IsDefault;
            targetItem.Children.Add(newFolder);
            targetItem.Dto.Children.Add(newFolder.Dto);

            // Position is the child count after the add, so the moved folder goes last: a target
            // with two children gives it position 3.
            sourceItem.Dto.Position = targetItem.Children.Count;
            sourceItem.Dto.ParentID = targetItem.ID;

            // The returned ID is written back even when the save returns zero or less.
            sourceItem.Dto.ID = await this.SaveFolder(sourceItem.Dto);
            sourceItem.ID = sourceItem.Dto.ID;
        }

        /// <summary>
        /// Saves the folder under the current case; a positive result is the folder ID and is
        /// returned to the caller. Only then is the multilingual name refreshed from the localized
        /// name, and any other result is returned unchanged.
        /// </summary>
        private async Task<int> SaveFolder(TelroVo.Core.Outlook.Model.FolderInfo folder)
        {
            var result = await this.WaitAsync(() => this._folderService.SaveFolder(this.CaseVM.ID, folder, this.Token));

            if (result > 0)
            {
                var name = this.LocalizationService.GetLocalizedValue(folder.Name);

                folder.UnlocalizedName = this.LocalizationService.SetLocalizedValue(folder.UnlocalizedName, name);
            }

            return result;
        }

        public bool CanCreateNewFolder
        {
            get { return _canCreateNewFolder; }
            set
            {
                this.SetProperty(ref _canCreateNewFolder, value, "CanCreateNewFolder");
            }
        }

        /// <summary>
        /// Navigates back first and then publishes the selected folder. In filter mode it goes out
        /// wrapped in SelectedFilterFolderEventArgs on SelectedFilterFolderEvent, otherwise as
        /// itself on SelectedFolderEvent.
        /// </summary>
        private void NavigateToFiling()
        {
            if (IsFilterFolder)
            {
                NavigationService.Back();
                MessageBroker.Publish<SelectedFilterFolderEvent, SelectedFilterFolderEventArgs>(new SelectedFilterFolderEventArgs() { FolderFilter = _selectedFolder });
                return;
            }
            NavigationService.Back();
            MessageBroker.Publish<SelectedFolderEvent, FolderViewModel>(_selectedFolder);
        }

        /// <summary>
        /// Enabled only after a folder has been selected; the SelectedFolder setter raises the
        /// change.
        /// </summary>
        private bool CanNavigateToFiling()
        {
            return SelectedFolder != null;
        }

        /// <summary>
        /// Gets or sets the selected folder.
        /// </summary>
        /// <value>
        /// The selected folder.
        /// </value>
        public FolderViewModel SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                // Before a new selection is taken, a pending new folder is committed. If its name
                // is empty, the DTO name is restored and the selection is refused, so the folder
                // stays in editing.
                if (_skipSelectedFolderSetter)
                    return;

                var editingItem = this.Folders.FirstOrDefault(x => x.IsInEditing);
                if (editingItem != null)
                {
                    if (String.IsNullOrEmpty(editingItem.Name))
                    {
                        editingItem.Name = editingItem.Dto.Name;
                        return;
                    }

                    // Not awaited: this runs until its first await and the setter then goes on,
                    // while CreateFolder(vm) assigns the committed folder to _selectedFolder once
                    // the save finishes.
                    CreateFolder(editingItem);
                }

                // Null is ignored, so the view cannot clear the selection.
                if (value != null)
                {
                    this.SetProperty(ref _selectedFolder, value, "SelectedFolder");
                    this.NavigateToFilingCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Commits a folder in editing: it is removed from the displayed list, saved, and put back
        /// at the top with its new ID. _originalFolders keeps the same instance throughout, so it
        /// needs no change.
        /// </summary>
        private async Task CreateFolder(FolderViewModel vm)
        {
            _skipSelectedFolderSetter = true;
            this.Folders.Remove(vm);

            // An empty edited name falls back to the default name in the DTO.
            vm.Dto.Name = String.IsNullOrEmpty(vm.Name) ? vm.Dto.Name : vm.Name;
            vm.Dto.UnlocalizedName = LocalizationService.InitializeMultistring(vm.Dto.Name);
            vm.ID = await this.SaveFolder(vm.Dto);
            vm.Dto.ID = vm.ID;
            this.Folders.Insert(0, vm);

            vm.IsInEditing = false;
            this.CreateFolderCommand.RaiseCanExecuteChanged();
            this.CanUpdateFolder = true;
            // Assigned to the field directly, so no property change is raised and
            // NavigateToFilingCommand is not re-queried.
            _selectedFolder = vm;
            _skipSelectedFolderSetter = false;
        }

        /// <summary>
        /// Gets or sets the folders.
        /// </summary>
        /// <value>The folders.</value>
        public ObservableCollection<FolderViewModel> Folders
        {
            // The private setter lets a search swap in a different collection; SetProperty
            // notifies bindings of the swap.
            get { return this._folders; }
            private set
            {
                this.SetProperty(ref this._folders, value, "Folders");
            }
        }

        /// <summary>
        /// Gets or sets the search key.
        /// </summary>
        /// <value>
        /// The search key.
        /// </value>
        public string SearchKey
        {
            get { return _searchKey; }
            set
            {
                // An unchanged key does not rebuild the list.
                if (_searchKey == value)
                    return;

                this.SetProperty(ref _searchKey, value, "SearchKey");

                // Searching builds detached copies of every matching folder at any depth as a flat
                // list; the copies have no DTO and no parent. An empty key shows the original tree
                // again in a list of its own, so a folder added to both lists is not added twice.
                if (!String.IsNullOrEmpty(_searchKey))
                {
                    var searchingFolders = new ObservableCollection<FolderViewModel>();
                    foreach (var folder in _originalFolders)
                    {
                        // Matching ignores case through ToLower on both sides: the key "inv"
                        // matches "Invoices" and "old invoices" at any depth under each top-level
                        // folder.
                        var matches = folder.ToFlattenedStructure((p) => (p as FolderViewModel).Name.ToLower().Contains(_searchKey.ToLower())).Cast<FolderViewModel>();

                        foreach (var match in matches)
                            searchingFolders.Add(new FolderViewModel(null, null, false, LocalizationService)
                            {
                                ID = match.ID,
                                Name = match.Name,
                                FolderName = match.FolderName,
                                Description = match.Description,
                                IsDefault = match.IsDefault,
                                IsCaseRelated = match.IsCaseRelated,
                                Path = match.Path,
                                SatisfiesSearchPattern = true
                            });
                    }

                    // Later additions go into this search list and into _originalFolders.
                    this.Folders = searchingFolders;

                    return;
                }

                // A copy, so removing and reinserting in the displayed list does not alter the
                // master list.
                this.Folders = new ObservableCollection<FolderViewModel>(_originalFolders);
            }
        }


        /// <summary>
        /// Supplies the case ID used to load and save folders and the case's own folder ID used to
        /// pick the default.
        /// </summary>
        public ICaseViewModel CaseVM { get; set; }

        #region Methods

        /// <summary>
        /// Fetches the case's folders, drops the "GetFoldersByCaseID" cache entry so the next load
        /// fetches fresh data, and builds a view model for each item. FindFolder then clears the
        /// first default it finds, and the default is set again from EditingFolderID when it is
        /// nonzero, otherwise from CaseVM.FolderID; for example, with EditingFolderID 12, folder 12
        /// becomes the default.
        /// </summary>
        public override async Task OnLoaded()
        {
            await base.OnLoaded();


            var items = await this.WaitAsync(() => this._folderService.GetFoldersByCaseID(this.CaseVM.ID, this.Token));
            // The cache entry is removed only when the service implements ICacheAbleService.
            ICacheAbleService cacheAccessor = this._folderService as ICacheAbleService;
            if (cacheAccessor != null)
            {
                cacheAccessor.RemoveEntryFromCache("GetFoldersByCaseID");
            }

            foreach (FolderInfo folderInfo in items)
                CreateFoldersTree(folderInfo, null);

            var defaultFolder = FindFolder(p => (p as FolderViewModel).IsDefault);

            if (defaultFolder != null)
                defaultFolder.IsDefault = false;

            var defaultFolderID = EditingFolderID != 0 ? EditingFolderID : CaseVM.FolderID;
            var found = FindFolder(p => (p as FolderViewModel).ID == defaultFolderID);

            if (found != null)
                found.IsDefault = true;
        }

        /// <summary>
        /// In filter mode, creation is disabled whatever the option says; otherwise the option
        /// decides.
        /// </summary>
        public override async Task OnDataLoaded()
        {
            if (IsFilterFolder)
                CanCreateNewFolder = false;
            else
                CanCreateNewFolder = await CheckCreateFolder();

            this.CreateFolderCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Searches each top-level folder's subtree in list order and returns the first match; it
        /// returns null when nothing matches.
        /// </summary>
        private FolderViewModel FindFolder(Func<IHierarchicalViewModel, bool> predicate)
        {
            foreach (FolderViewModel folderVM in this.Folders)
            {
                var item = folderVM.ToFlattenedStructure(predicate).FirstOrDefault();

                if (item is FolderViewModel)
                    return item as FolderViewModel;
            }

            return null;
        }

        /// <summary>
        /// Each item becomes a view model with the given parent and is added to both lists; any
        /// folder whose ID equals CaseVM.FolderID is marked default and announced.
        /// </summary>
        private void CreateFoldersTree(FolderInfo folderInfo, FolderViewModel parent)
        {
            var newFolderVM = new FolderViewModel(folderInfo,
                                                parent,
                                                false,
                                                LocalizationService);

            Folders.Add(newFolderVM);
            _originalFolders.Add(newFolderVM);

            newFolderVM.IsDefault = newFolderVM.ID == this.CaseVM.FolderID;

            if (newFolderVM.IsDefault)
                this.OnDefaultFolderChanged(new DefaultFolderChangedEventArgs(newFolderVM));
        }

        /// <summary>
        /// A new mail item switches to the filed view and passes the mail item to it.
        /// </summary>
        protected override void MailItemChanged()
        {
            base.MailItemChanged();

            this.NavigationService.For<IFiledViewModel>()
                                  .WithParam(x => x.MailItem, MailItem)
                                  .Navigate();
        }

        /// <summary>
        /// Called when the view model is unloaded.
        /// Override this method to introduce specifci unloading logic.
        /// </summary>
        /// <returns></returns>
        public override async Task OnUnloaded()
        {
            // Both lists are cleared because, after a search or after clearing one, Folders is a
            // different collection from _originalFolders.
            await base.OnUnloaded();

            this.Folders.Clear();
            _originalFolders.Clear();
        }

        #endregion Methods

        #region Commands

        public DelegateCommand CreateFolderCommand { get; private set; }

        public DelegateCommand<IDroppingElement> DroppingFolderCommand { get; private set; }

        public DelegateCommand NavigateToFilingCommand { get; private set; }

        public DelegateCommand<object> KeyEnterEventCommand { get; private set; }

        #endregion Commands

        /// <summary>
        /// When nonzero, names the folder that OnLoaded marks as default in place of
        /// CaseVM.FolderID; CreateFolder() resets it to 0.
        /// </summary>
        public int EditingFolderID { get; set; }

        /// <summary>
        /// Chooses which event NavigateToFiling publishes and disables folder creation.
        /// </summary>
        public bool IsFilterFolder { get; set; }

        #region Events Raisers

        /// <summary>
        /// Raises the <see cref="DefaultFolderChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="TelroVo.Kleos.Outlook.Infrastractures.ViewModels.DefaultFolderChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDefaultFolderChanged(DefaultFolderChangedEventArgs e)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null reference.
            var handler = DefaultFolderChanged;

            if (handler != null)
                handler(this, e);
        }
    }

    #endregion

}
