namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Kind of client that asks for a token or a session.
    /// </summary>
    public enum ClientType
    {
        OutlookPlugin,
        Remote
    }

    /// <summary>
    /// Kind of device the client runs on.
    /// </summary>
    public enum CLientDeviceType
    {
        Desk
    }
}
