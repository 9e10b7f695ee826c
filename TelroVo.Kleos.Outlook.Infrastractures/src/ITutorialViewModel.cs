namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// The onboarding tour page, opened from the shell's "see tutorial" command.
    /// </summary>
    public interface ITutorialViewModel : IViewModel
    {
    }
}
