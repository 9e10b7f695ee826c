/*
 * Signs the add-in user in against an identity server and builds the session context that the REST
 * services then use. LoginUser sends a password grant to each configured base URI in turn until
 * one returns a token. LoginWeb runs a browser sign-in limited by a timeout read from app
 * settings. Both read the session id claim from the JWT, persist a LoginPersisterState under
 * "ILoginViewModel", refresh the service URIs and compare local and server versions before asking
 * the server for session info. A version mismatch stores download links in settings and throws
 * OldVersionException. The remaining methods are thin GET/POST calls through the base class, and
 * ThereWasAnError folds the parts of a token response into one log message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Serilog;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Gets GetAsync, PostWKAsync and TOKEN_ENDPOINT from BaseAuthenticationService, and passes the
    /// base class the same persister and URI environment instances it keeps for itself.
    /// </summary>
    public class LoginService : BaseAuthenticationService, ILoginService
    {
        private readonly IStatePersister _statePersister;
        private readonly IRestUriEnvironment _restUriEnvironment;
        private readonly ISettingsService _settingService;
        private readonly ILocalizationService _localizationService;
        /// <summary>
        /// These are app setting keys. KLEOS_DOWNLOAD and KLEOS_SERVER_DOWNLOAD are also the
        /// setting names under which the download links are saved.
        /// </summary>
        private const string KLEOS_VERSION = "KleosForOutlookVersion";
        private const string KLEOS_DOWNLOAD = "KleosForOutlookLinkDownload";
        private const string KLEOS_SERVER_DOWNLOAD = "KleosForOutlookLinkServerDownload";
        private const string KLEOS_LOGIN_TIMEOUT = "LoginTimeout";
        /// <summary>
        /// Number of seconds LoginWeb allows the browser sign-in before cancelling it. It is set
        /// once in the constructor.
        /// </summary>
        private readonly int _loginTimeout;
        public LoginService(IStatePersister statePersister, ISettingsService settingsService, IRestUriEnvironment restUriEnvironment, ILocalizationService localizationService)
            : base(statePersister, restUriEnvironment)
        {
            _statePersister = statePersister;
            _settingService = settingsService;
            _restUriEnvironment = restUriEnvironment;
            _localizationService = localizationService;

            // Falls back to 60 seconds when the setting is missing or not an integer, so "abc"
            // gives 60 and "120" gives 120. A value such as "0" still parses and is kept as it is.
            // The catch covers failures while reading the configuration.
            try
            {
                //Read timeout value from the app config
                var timeOut = 0;
                if (int.TryParse(ConfigurationManager.AppSettings[KLEOS_LOGIN_TIMEOUT],out timeOut))
                {
                    _loginTimeout = timeOut;
                }
                else
                {
                    _loginTimeout = 60;
                }
            }
            catch
            {
                // If there is an error, let's use 1 minute as timeout
                _loginTimeout = 60;
            }
        }

        /// <summary>
        /// The returned value comes from GetSessionInfo. The WkContext built here is what gets
        /// persisted and passed to RefreshUri and the version lookups before that call.
        /// </summary>
        public async Task<WkContext> LoginUser(string username, string password, string lawfirm, CancellationToken cancellationToken)
        {
            var countrycode = _settingService.GetSettings("CountryCode");
            var request = new TokenInfoRequest
            {
                grant_type = "password",
                username = username + "@" + lawfirm + "." + countrycode,
                password = password,
                client_id = "YOUR_CLIENT_ID",
                client_secret = "YOUR_CLIENT_SECRET",
                scope = "kleosLegal kleosStateful kleosIdentity offline_access",
                client_type = ClientType.OutlookPlugin
            };
            // The only info we're interested in the TokenInfoRequest is username, password
            var info = new LoginUserInfo
            {
                Username = username,
                Password = password,
                ClientType = ClientType.OutlookPlugin,
                DeviceType = CLientDeviceType.Desk
            };

            string jwtToken = null;
            IList<Exception> exceptions = new List<Exception>();
            // Tries the base URIs in order and stops at the first one that returns a token. A
            // failure is only recorded, so the loop moves on to the next URI.
            foreach (var uri in _restUriEnvironment.ConfigurationBaseUris())
            {
                try
                {
                    Log.Verbose("Request to url " + uri + "/connect/token.");
                    jwtToken = await AuthenticationHelper.GetToken(request, _statePersister, uri + TOKEN_ENDPOINT, cancellationToken);
                    // The URI that issued the token is saved under "LoggedAuthorityEndpoint", and
                    // a null URI is saved as an empty string.
                    _statePersister.save(uri ?? string.Empty, "LoggedAuthorityEndpoint");
                    break;
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            // When every URI failed, the first recorded failure is rethrown, not the last.
            if (string.IsNullOrEmpty(jwtToken) && exceptions.Any())
            {
                throw exceptions.First();
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            var parsedJwt = tokenHandler.ReadToken(jwtToken) as JwtSecurityToken;
            // The claim type is matched ignoring case, and the first matching claim wins.
            var sessionId = parsedJwt.Claims.FirstOrDefault(c => string.Equals("kleosSessionId", c.Type, StringComparison.InvariantCultureIgnoreCase))?.Value;
            // SessionID is parsed from the claim text and ContextId is left empty. Site repeats
            // the firm and country part of the token username.
            var context = new WkContext
            {
                SessionID = long.Parse(sessionId),
                ContextId = Guid.Empty,
                Site = lawfirm + "." + countrycode,
                ClientType = info.ClientType,
                UserName = username,
            };

            var res = new LoginPersisterState { User = context };

            // Saved before RefreshUri runs, and RefreshUri receives the same context.
            _statePersister.save(res, "ILoginViewModel");

            // Take URIs from harmony
            await _restUriEnvironment.RefreshUri(context, cancellationToken);

            // The version check runs only when the local version setting is present and the server
            // reports a non-empty version. Otherwise the login goes straight to session info.
            var currentLocalVersion = ConfigurationManager.AppSettings[KLEOS_VERSION];
            if (!string.IsNullOrEmpty(currentLocalVersion))
            {
                var currentServerVersion = await _restUriEnvironment.KleosVersion(context, cancellationToken);
                if (!string.IsNullOrEmpty(currentServerVersion))
                {
                    // Only equality matters. Any non-zero result counts as a mismatch, so a server
                    // "3.0" against a local "3.1" throws just as "3.2" would.
                    var result = string.Compare(currentServerVersion, currentLocalVersion);
                    Log.Verbose("Local version: " + currentLocalVersion + ", Server version: " + currentServerVersion);
                    if (result != 0)
                    {
                        // Save options in settings to download latest version
                        _statePersister.save(lawfirm, "LastLawFirmLogged");
                        // The download links are written to settings before the exception, so they
                        // stay stored even though the login fails.
                        _settingService.SaveSettings(await _restUriEnvironment.KleosDownload(context, cancellationToken), KLEOS_DOWNLOAD);
                        _settingService.SaveSettings(await _restUriEnvironment.KleosServerDownload(context, cancellationToken), KLEOS_SERVER_DOWNLOAD);

                        throw new OldVersionException(currentServerVersion);
                    }
                }
            }

            // Reached only when the versions match or the check was skipped.
            return await GetAsync<WkContext>("/LoginManager/GetSessionInfo", cancellationToken);
        }

        /// <summary>
        /// Posts with no body and returns whatever the base call deserializes.
        /// </summary>
        public async Task<object> LogOff(CancellationToken cancellationToken)
        {
            return await PostWKAsync<object>("/LoginManager/Logoff", null, cancellationToken);
        }

        public async Task<IEnumerable<LanguageInfo>> GetLanguages(CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<LanguageInfo>>("/LanguageManager/GetLanguageID", cancellationToken);
        }

        /// <summary>
        /// Any exception, cancellation included, becomes false, so a caller cannot tell a refusal
        /// from a failed call.
        /// </summary>
        public async Task<bool> IsAuthorizedToCreateDocuments(CancellationToken cancellationToken)
        {
            try
            {
                return await GetAsync<bool>("/DocumentManager/DocumentAuthorization", cancellationToken);
            }
            catch
            {
                return false;
            }
        }

        public async Task<WkContext> LoginWeb(bool isAutoLogin, CancellationToken cancellationToken)
        {
            // The localized texts are HTML-encoded before they reach OfficeWebBroker.
            var labels = new ClosePageLabel()
            {
                Title = WebUtility.HtmlEncode(_localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login.Form.CallbackPageTitle/")),
                Message = WebUtility.HtmlEncode(_localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login.Form.CallbackMessage/")),
                TitlePage = WebUtility.HtmlEncode(_localizationService.LocalizedString("Resources/Kleos.Outlook.AddIn/Login.Form.CallbackTitle/"))
            };

            // Only the first base URI is used here, unlike the fallback loop in LoginUser.
            var uri = _restUriEnvironment.ConfigurationBaseUris().FirstOrDefault();
            Log.Verbose("Autority url " + uri + "/connect/token.");
            string jwtToken;
            // This separate token source bounds only the browser sign-in by _loginTimeout seconds.
            // The caller's cancellationToken is not given to the broker and is used only for the
            // later REST calls.
            using (var ct = new CancellationTokenSource())
            {
                ct.CancelAfter(TimeSpan.FromSeconds(_loginTimeout));
                var browser = new OfficeWebBroker(uri, null, ct.Token, "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", "kleosLegal kleosStateful kleosIdentity offline_access openid kleosWebApi", ClientType.OutlookPlugin.ToString(), labels);

                var response = await browser.AuthenticateAsync();
                string error;
                // Errors are logged and null is returned instead of throwing, so callers of
                // LoginWeb must expect a null context.
                if (ThereWasAnError(response, out error))
                {
                    Log.Error(error);
                    return null;
                }

                var tokenHandler = new JwtSecurityTokenHandler();
                jwtToken = response.AccessToken;
                var parsedJwt = tokenHandler.ReadToken(jwtToken) as JwtSecurityToken;
                var userName = parsedJwt.Claims.FirstOrDefault(c => string.Equals("userName", c.Type, StringComparison.InvariantCultureIgnoreCase))?.Value?.ToLower();
                var tenantName = parsedJwt.Claims.FirstOrDefault(c => string.Equals("tenantName", c.Type, StringComparison.InvariantCultureIgnoreCase))?.Value?.ToLower();
                var countryCode = parsedJwt.Claims.FirstOrDefault(c => string.Equals("countryCode", c.Type, StringComparison.InvariantCultureIgnoreCase))?.Value?.ToLower();

                var user = userName + "@" + tenantName + "." + countryCode;

                var tokenDataStore = new TokenDataStore(_statePersister);
                // For example, an ExpiresIn of 3600 ends up as the current time plus one hour,
                // expressed in Unix milliseconds.
                var tokenInfoResult = new TokenInfoResult
                {
                    access_token = response.AccessToken,
                    expires_in = response.ExpiresIn,
                    refresh_token = response.RefreshToken,
                    token_type = response.TokenType,

                };

                // the expires_in is long not an epoch, we need to convert it
                tokenInfoResult.expires_in = DateTimeOffset.Now.AddSeconds(tokenInfoResult.expires_in)
                    .ToUnixTimeMilliseconds();

                Log.Verbose("Store Token for user {username}", user);
                tokenDataStore.StoreToken(tokenInfoResult, user);
                // Uses the same key as LoginUser, and a null authority is saved as an empty
                // string.
                _statePersister.save(browser.Authority ?? string.Empty, "LoggedAuthorityEndpoint");

                var sessionId = parsedJwt.Claims.FirstOrDefault(c => string.Equals("kleosSessionId", c.Type, StringComparison.InvariantCultureIgnoreCase))?.Value;
                var context = new WkContext
                {
                    SessionID = long.Parse(sessionId),
                    ContextId = Guid.Empty,
                    Site = tenantName + "." + countryCode,
                    ClientType = ClientType.OutlookPlugin,
                    UserName = userName,
                };

                // Unlike LoginUser, this also records whether the sign-in was automatic.
                var res = new LoginPersisterState { User = context, AutoLogin = isAutoLogin };

                _statePersister.save(res, "ILoginViewModel");

                await _restUriEnvironment.RefreshUri(context, cancellationToken);

                var currentLocalVersion = ConfigurationManager.AppSettings[KLEOS_VERSION];
                if (!string.IsNullOrEmpty(currentLocalVersion))
                {
                    var currentServerVersion = await _restUriEnvironment.KleosVersion(context, cancellationToken);
                    if (!string.IsNullOrEmpty(currentServerVersion))
                    {
                        var result = string.Compare(currentServerVersion, currentLocalVersion);
                        Log.Verbose("Local version: " + currentLocalVersion + ", Server version: " + currentServerVersion);
                        if (result != 0)
                        {
                            // Save options in settings to download latest version
                            _statePersister.save(tenantName, "LastLawFirmLogged");
                            _settingService.SaveSettings(await _restUriEnvironment.KleosDownload(context, cancellationToken), KLEOS_DOWNLOAD);
                            _settingService.SaveSettings(await _restUriEnvironment.KleosServerDownload(context, cancellationToken), KLEOS_SERVER_DOWNLOAD);

                            // The stored token is removed before the exception, so a mismatched
                            // version leaves no saved token for this user.
                            tokenDataStore.Delete(user);
                            throw new OldVersionException(currentServerVersion);

                        }
                    }

                }
                return await GetAsync<WkContext>("/LoginManager/GetSessionInfo", cancellationToken);
            }
        }

        /// <summary>
        /// Returns true for a null response or whenever any part adds text to the message. An empty
        /// message means success. A 400 response whose Error is "invalid_grant" gives "HttpStatus:
        /// 400 BadRequest, invalid_grant".
        /// </summary>
        private bool ThereWasAnError(TokenResponse tokenResponse, out string messageToLog)
        {
            messageToLog = "";

            if (tokenResponse == null)
            {
                return true;
            }

            var httpStatus = "";
            // If reading the status code throws, httpStatus stays empty and no status text is
            // added. Status 200 adds nothing either.
            try
            {
                httpStatus = ((int)tokenResponse.HttpStatusCode).ToString();
            }
            catch (Exception)
            {
            }

            if (httpStatus != "200" && httpStatus != "")
            {
                messageToLog = messageToLog + "HttpStatus: " + httpStatus + " " + tokenResponse.HttpStatusCode.ToString();
            }

            if (tokenResponse.Exception != null)
            {
                messageToLog = tokenResponse.Exception.ToString();
                if (tokenResponse.Exception.InnerException != null)
                {
                    messageToLog = messageToLog + ", " + tokenResponse.Exception.InnerException.Message;
                }
            }

            if (tokenResponse.Error != null)
            {
                messageToLog = messageToLog + ", " + tokenResponse.Error;
            }

            // JSON fields are read only when the body is an object. The "error" field is skipped
            // when tokenResponse.Error is already in the message, and innerException is read only
            // when ExceptionMessage is present.
            if (tokenResponse.Json.ValueKind == System.Text.Json.JsonValueKind.Object)
            {
                // Fill error message form Json response 
                if (tokenResponse.Json.TryGetProperty("error", out var error) && error.ValueKind != System.Text.Json.JsonValueKind.Null && !messageToLog.Contains(tokenResponse.Error))
                {
                    messageToLog = messageToLog + ", " + error.ToString();
                }
                if (tokenResponse.Json.TryGetProperty("ExceptionMessage", out var exceptionMessage) && exceptionMessage.ValueKind != System.Text.Json.JsonValueKind.Null)
                {
                    messageToLog = messageToLog + ", " + exceptionMessage.ToString();
                    if (tokenResponse.Json.TryGetProperty("innerException", out var innerException) && innerException.ValueKind != System.Text.Json.JsonValueKind.Null)
                    {
                        messageToLog = messageToLog + ", " + innerException.ToString();
                    }
                }
            }

            if (messageToLog != "")
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Holds the token request fields. LoginUser fills all of them except refresh_token.
    /// </summary>
    public class TokenInfoRequest : ITokenInfoRequest
    {
        public string grant_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
        public ClientType client_type { get; set; }
    }
}
