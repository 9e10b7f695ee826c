namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    /// <summary>
    /// The start page of the shell: it picks the scenario for the current mail.
    /// </summary>
    public interface IChoiceScenarioViewModel : IViewModel
    {
    }
}
