namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// The steps of the tutorial, in the order they are shown.
    /// </summary>
    public enum EnumTutorial
    {
        Welcome,
        Filing,
        NewMail
    }
}
