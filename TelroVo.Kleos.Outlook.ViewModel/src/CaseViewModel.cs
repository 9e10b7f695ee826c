/*
 * Turns a CaseInfo and an optional FolderInfo into a tree node. It copies the case fields into the
 * inherited properties and puts a single FolderViewModel under itself as its only child, either at
 * construction or on first expansion when lazy loading is on. RefreshDataCommand publishes a
 * RefreshEvent through the message broker. Resources passes the localization service's dictionary
 * through.
 */
using Prism.Commands;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class CaseViewModel : BoxViewModel, ICaseViewModel, ILocalizableViewModel
    {
        private readonly CaseInfo _caseInfo;
        private readonly FolderInfo _folderInfo;
        private int _folderID;
        private ILocalizationService _localizationService;
        private IMessageBroker _messageBroker;

        public string Reference { get; set; }
        public double CapOnHours { get; set; }
        public double CapOnFees { get; set; }

        /// <summary>
        /// Only the full constructor sets the services, the DTOs and RefreshDataCommand. On an
        /// instance built here, Resources would dereference a null service and RefreshDataCommand
        /// stays null.
        /// </summary>
        public CaseViewModel() : base(null, false) { }

        public CaseViewModel(CaseViewModel parent, CaseInfo caseInfo, FolderInfo folderInfo, bool isLazyLoading, ILocalizationService localizationService, IMessageBroker messageBroker)
            : base(parent, isLazyLoading)
        {
            _caseInfo = caseInfo;
            _folderInfo = folderInfo;
            _localizationService = localizationService;
            _messageBroker = messageBroker;

            // caseInfo is dereferenced at once, so it must not be null, unlike folderInfo.
            ID = _caseInfo.ID;
            Name = _caseInfo.Name;
            Description = _caseInfo.Description;
            Reference = _caseInfo.Reference;
            CapOnFees = _caseInfo.CapOnFees;
            CapOnHours = _caseInfo.CapOnHours;

            // When no folder is given, the name is the literal "No Default folder" without
            // localization, and FolderID becomes -1.
            FolderName = _folderInfo != null ? _localizationService.GetLocalizedValue(_folderInfo.Name) : "No Default folder";

            FolderID = _folderInfo != null ? _folderInfo.ID : -1;

            RefreshDataCommand = new DelegateCommand(RefreshData);
            // In lazy mode the base constructor has already added a placeholder child, and
            // LoadChildren runs later when IsExpanded is first set.
            if (!IsLazyLoading)
                LoadChildren();
        }
        private void RefreshData()
        {
            _messageBroker.Publish<RefreshEvent, RefreshEventArgs>(new RefreshEventArgs());
        }

        public CaseInfo CaseDTO
        {
            get
            {
                return _caseInfo;
            }
        }

        public FolderInfo FolderDTO
        {
            get { return _folderInfo; }
        }

        public int FolderID
        {
            get { return _folderID; }
            set
            {
                SetProperty(ref _folderID, value);
            }
        }

        public Dictionary<string, string> Resources
        {
            get { return _localizationService.Resources; }
        }

        public DelegateCommand RefreshDataCommand { get; private set; }

        public override void LoadChildren()
        {
            // The folder child is created without lazy loading. It receives _folderInfo even when
            // that is null.
            Children.Add(new FolderViewModel(_folderInfo, this, false, _localizationService));
        }
    }
}
