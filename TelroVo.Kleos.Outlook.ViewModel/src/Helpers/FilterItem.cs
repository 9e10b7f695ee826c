namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    /// <summary>
    /// One entry of a search control's filter list.
    /// </summary>
    public class FilterItem : ViewModelBase
    {
        private bool _isSelected;

        public string Name { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }
    }
}
