namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// Page that searches mail patterns by key.
    /// </summary>
    public interface IMailPatternViewModel : IViewModel
    {
        string SearchKey { get; set; }
    }
}
