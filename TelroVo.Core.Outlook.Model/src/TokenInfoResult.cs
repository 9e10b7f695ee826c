namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// OAuth 2.0 token response; the member names are the JSON names. Once stored, expires_in
    /// holds the expiry instant in Unix milliseconds instead of the lifetime in seconds.
    /// </summary>
    public class TokenInfoResult
    {
        public string access_token { get; set; }

        public long expires_in { get; set; }

        public string refresh_token { get; set; }

        public string token_type { get; set; }
    }
}
