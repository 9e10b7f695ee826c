namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// State of the add-in in one Outlook window, as the add-in reports it with
    /// IAddinApplication.HandleButtonPanelStatusChangedFromOutlook.
    /// </summary>
    public enum AddinInstanceStatus
    {
        Unknown,
        Disabled,
        Enabled,
        /// <summary>
        /// The window shows a module other than Mail, where the pane is hidden.
        /// </summary>
        NotVisible
    }
}
