namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Sign-in state persisted under the key "ILoginViewModel".
    /// </summary>
    public class LoginPersisterState
    {
        public WkContext User { get; set; }

        public bool AutoLogin { get; set; }

        public bool HasAuthorizionForDocuments { get; set; }

        /// <summary>
        /// Taken from the "ide_ID" claim of the access token.
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Taken from the domain of the e-mail claim of the access token.
        /// </summary>
        public string SiteCode { get; set; }
    }
}
