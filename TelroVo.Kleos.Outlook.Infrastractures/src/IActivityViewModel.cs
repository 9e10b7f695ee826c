namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// The activity page.
    /// </summary>
    public interface IActivityViewModel : IViewModel
    {
    }
}
