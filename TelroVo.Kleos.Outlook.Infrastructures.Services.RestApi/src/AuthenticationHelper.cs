/*
 * Builds HttpClients whose requests get a bearer token as they are sent, and gets that token. A
 * stored token is used while it is still valid; otherwise a new one comes from the token endpoint,
 * by an explicit request or by the stored refresh token. The user name and request context come
 * from the saved "ILoginViewModel" login state, and the context reaches the server as a base64
 * JSON "WKContext" header. Stored tokens hold an absolute expiry instead of the server's lifetime.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.WPF;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public static class AuthenticationHelper
    {

        public const string CLIENT_ID = "YOUR_CLIENT_ID";
        public const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";
        public const string SCOPES = "kleosLegal kleosStateful kleosIdentity offline_access openid kleosWebApi";

        public static HttpClient GetBaseClient(string authenticationUri, IStatePersister statePersister, CancellationToken token, TokenInfoRequest infoRequest = null)
        {
            HttpClient client = new HttpClient(
                   new AuthenticatedHttpClientHandler(
                       getToken: (() => GetToken(infoRequest, statePersister, authenticationUri, token))))
            {
                BaseAddress = new Uri(authenticationUri)
            };
            // This value-less "Bearer" default header is what makes AuthenticatedHttpClientHandler
            // act. For each request, the handler replaces it with "Bearer" plus the token from
            // GetToken. Every request on this client calls GetToken with the same captured
            // infoRequest and cancellation token.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer");

            return client;
        }

        public static async Task<string> GetToken(TokenInfoRequest tokenInfoRequest, IStatePersister statePersister, string authenticationUri, CancellationToken token)
        {
            var user = tokenInfoRequest != null ? tokenInfoRequest.username : GetUserName(statePersister);
            Log.Verbose("Retrieve Token from datastore for user {username}", user);
            var tokenDataStore = new TokenDataStore(statePersister);
            TokenInfoResult token_info = tokenDataStore.GetToken<TokenInfoResult>(user);
            // With neither an explicit request nor a stored token there is nothing to send, so the
            // call ends as cancelled.
            if (tokenInfoRequest == null && token_info == null)
            {
                throw new OperationCanceledException(token);
            }

            // Once stored, expires_in is an expiry instant in Unix milliseconds (see below), so it
            // is compared with the current time in the same unit. An explicit request together
            // with a still-valid stored token returns the stored token without calling the server.
            if (token_info == null || token_info.expires_in < new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds())
            {
                Log.Information("Refresh Token for user {username}", user);
                try
                {
                    IDictionary<string, string> headers = new Dictionary<string, string>
                    {
                        { "Content-Type", "application/x-www-form-urlencoded" }
                    };
                    var wkContext = GetContext(statePersister);
                    headers = GetHeadersContext(headers, wkContext);

                    TokenInfoResult result;
                    // A plain client is used, so the token call does not pass through
                    // AuthenticatedHttpClientHandler and ask for a token again. The form content
                    // type in headers makes PostAsync send the request form-encoded. An explicit
                    // request takes precedence over a refresh built from the stored refresh token.
                    using (var client = new HttpClient())
                        result = await client
                            .PostAsync<TokenInfoResult>(
                            authenticationUri,
                            tokenInfoRequest ?? GetTokenInfoRequest(token_info.refresh_token),
                            token, headers);

                    if (result != null)
                    {
                        // The server's lifetime in seconds becomes an absolute expiry: an
                        // expires_in of 3600 is stored as now plus one hour, in Unix milliseconds.
                        result.expires_in = new DateTimeOffset(DateTime.Now.AddSeconds(result.expires_in)).ToUnixTimeMilliseconds();
                        Log.Verbose("Store Token for user {username}", user);
                        tokenDataStore.StoreToken(result, user);
                        return result.access_token;
                    }
                }
                catch (System.Exception e)
                {
                    // forbidden
                    Log.Error(e, "Error during refresh token for user {username}", user);
                }
                // Reached when the post throws or returns null, and in both cases the caller gets
                // a Forbidden AuthException.
                throw new AuthException("Error during reresh token") { ErrorCode = ErrorCode.Forbidden };
            }
            
            return token_info.access_token;
        }

        /// <summary>
        /// The context is serialized with Json.NET, encoded as UTF-8 and then as base64, and a null
        /// context is serialized as "null". With null headers a new dictionary is created;
        /// otherwise the given one receives the entry and is returned.
        /// </summary>
        public static IDictionary<string, string> GetHeadersContext(IDictionary<string, string> headers, WkContext context)
        {
            var contextJson = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(context));
            if (headers != null) headers.Add("WKContext", Convert.ToBase64String(contextJson));
            else headers = new Dictionary<string, string> { { "WKContext", Convert.ToBase64String(contextJson) } };
            return headers;
        }

        private static string GetUserName(IStatePersister statePersister)
        {
            // This is the key for the token store, formed as user name, "@" and site, e.g.
            // "user1@siteA".
            return statePersister.Load<LoginPersisterState>("ILoginViewModel").User.UserName + "@" + statePersister.Load<LoginPersisterState>("ILoginViewModel").User.Site;
        }

        private static TokenInfoRequest GetTokenInfoRequest(string token)
        {
            return new TokenInfoRequest()
            {
                grant_type = "refresh_token",
                client_id = CLIENT_ID,
                client_secret = CLIENT_SECRET,
                scope = SCOPES,
                refresh_token = token,
                client_type = ClientType.Remote
            };
        }

        private static WkContext GetContext(IStatePersister statePersister)
        {
            // Returns null when no login is saved or the login has no user, and the WKContext
            // header then carries a serialized null.
            var logged=statePersister.Load<LoginPersisterState>("ILoginViewModel");
            if(logged?.User != null)
            {
                return new  WkContext()
                {
                    ClientType = logged.User.ClientType,
                    ContextId = logged.User.ContextId,
                    SessionID = logged.User.SessionID,
                    Site = logged.User.Site,
                    UserName = logged.User.UserName,

                };
            }      
            return null;
        }


    }
}
