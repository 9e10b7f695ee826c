namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Credentials and client of a password sign-in.
    /// </summary>
    public class LoginUserInfo
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public ClientType ClientType { get; set; }

        public CLientDeviceType DeviceType { get; set; }
    }
}
