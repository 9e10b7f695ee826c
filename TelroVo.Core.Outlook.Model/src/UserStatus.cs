namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Sign-in status of the user as the add-in sees it (IEnviromentViewModel.UserOpStatus).
    /// NotLogged comes first, so it is the default value: the status a fresh session starts with
    /// before anything is known.
    /// </summary>
    public enum UserStatus
    {
        /// <summary>
        /// Nobody is signed in, or the stored token is gone.
        /// </summary>
        NotLogged,

        /// <summary>
        /// A user is signed in and a token is stored.
        /// </summary>
        Logged,

        /// <summary>
        /// The add-in is switched off for this user.
        /// </summary>
        Disabled,

        /// <summary>
        /// The status could not be determined.
        /// </summary>
        Unknown
    }
}
