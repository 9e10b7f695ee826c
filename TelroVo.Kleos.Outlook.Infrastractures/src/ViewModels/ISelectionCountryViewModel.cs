namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// The page where the user picks the country (environment) to sign in to.
    /// </summary>
    public interface ISelectionCountryViewModel : IViewModel
    {
    }
}
