namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// Page that searches mail patterns by key, for the case SelectedId.
    /// </summary>
    public interface IMailPatternViewModel : IViewModel
    {
        string SearchKey { get; set; }
        int SelectedId { get; set; }
    }
}
