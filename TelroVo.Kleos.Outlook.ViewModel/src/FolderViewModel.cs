using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A case folder in the folder tree. Its children are built from Dto.Children; a folder made
    /// only for display (a search result) has no Dto.
    /// </summary>
    public class FolderViewModel : BoxViewModel
    {
        private readonly ILocalizationService _localizationService;
        private bool _isDefault;
        private bool _isCaseRelated;
        private bool _isInEditing;
        private bool _satisfiesSearchPattern;
        private string _path;

        public FolderViewModel(FolderInfo dto, IHierarchicalViewModel parent, bool isLazyLoading, ILocalizationService localizationService)
            : base(parent, isLazyLoading)
        {
            Dto = dto;
            _localizationService = localizationService;
            if (dto != null)
            {
                ID = dto.ID;
                Name = localizationService.GetLocalizedValue(dto.Name);
                FolderName = Name;
                IsCaseRelated = dto.IsCaseRelated;
            }
            // "Documents/Letters" for a sub-folder Letters of Documents.
            Path = parent is FolderViewModel folder ? folder.Path + "/" + Name : Name;

            if (!IsLazyLoading)
                LoadChildren();
        }

        public FolderInfo Dto { get; }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { SetProperty(ref _isDefault, value); }
        }

        /// <summary>
        /// Only case-related folders can be moved.
        /// </summary>
        public bool IsCaseRelated
        {
            get { return _isCaseRelated; }
            set { SetProperty(ref _isCaseRelated, value); }
        }

        /// <summary>
        /// True while a new folder is being named.
        /// </summary>
        public bool IsInEditing
        {
            get { return _isInEditing; }
            set { SetProperty(ref _isInEditing, value); }
        }

        public bool SatisfiesSearchPattern
        {
            get { return _satisfiesSearchPattern; }
            set { SetProperty(ref _satisfiesSearchPattern, value); }
        }

        public string Path
        {
            get { return _path; }
            set { SetProperty(ref _path, value); }
        }

        public override void LoadChildren()
        {
            if (Dto?.Children == null)
                return;

            foreach (var child in Dto.Children)
                Children.Add(new FolderViewModel(child, this, false, _localizationService));
        }
    }
}
