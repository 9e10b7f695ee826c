namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// The page that adds a follow-up to a filed mail.
    /// </summary>
    public interface IFollowUpViewModel : IViewModel
    {
    }
}
