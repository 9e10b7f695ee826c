/*
 * AuthenticateAsync runs its steps in a fixed order: build the authorize URL, start the listener,
 * open the browser, take one request, answer it with the close page, check the callback, then post
 * the code to the token endpoint. The listener starts before the browser opens, so the redirect
 * finds something listening. The PKCE challenge and verifier come from the shared Code state,
 * which is set once per call. The private helpers open the browser, parse the callback query and
 * pick a loopback port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using Serilog;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Signs in through the system browser: opens the authority's authorize endpoint with a PKCE challenge and a
    /// loopback redirect URI, waits on a local listener for the callback, answers the browser with the close page
    /// and exchanges the code for a token. Failures come back as an error TokenResponse, never as an exception.
    /// </summary>
    public class OfficeWebBroker
    {
        private readonly string _redirectUri;
        /// <summary>
        /// This token is the only way to stop waiting for the browser callback; if it is never
        /// cancelled, the wait has no limit.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _scope;
        private readonly string _clientType;
        private readonly ClosePageLabel _closePageLabel;

        /// <param name="redirectUri">The loopback address to listen on; null takes a free port on 127.0.0.1.</param>
        public OfficeWebBroker(string authority, string redirectUri, CancellationToken cancellationToken, string clientId, string clientSecret,
            string scope, string clientType, ClosePageLabel closePageLabel)
        {
            // Dropping the trailing slash lets "/connect/authorize" and "/connect/token" be
            // appended without a doubled slash.
            Authority = authority?.TrimEnd('/');
            _redirectUri = redirectUri;
            _cancellationToken = cancellationToken;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _scope = scope;
            _clientType = clientType;
            _closePageLabel = closePageLabel ?? new ClosePageLabel();
        }

        /// <summary>The authority the user signed in at.</summary>
        public string Authority { get; }

        public async Task<TokenResponse> AuthenticateAsync()
        {
            try
            {
                // The challenge in the URL and the verifier sent at the exchange must be one PKCE
                // pair, because with S256 the server accepts the code only when the verifier
                // hashes to that challenge.
                Code.Init();
                // The same string serves as the listener prefix, in the authorize URL and in the
                // token request, because OAuth servers compare the redirect URI of both requests.
                var redirectUri = _redirectUri ?? $"http://127.0.0.1:{GetFreePort()}/";
                // The state is fresh for each call, and the callback must echo it back, which ties
                // the answer to this request.
                var state = Guid.NewGuid().ToString("N");
                var authorizeUrl = new RequestUrl(Authority + "/connect/authorize").CreateAuthorizeUrl(_clientId, "code", _scope, redirectUri, state,
                    codeChallenge: Code.CodeChallenge, codeChallengeMethod: "S256");

                string query;
                using (var listener = new HttpListener())
                {
                    listener.Prefixes.Add(redirectUri);
                    listener.Start();
                    Log.Verbose("Open browser on {url}", authorizeUrl);
                    OpenBrowser(authorizeUrl);

                    var contextTask = listener.GetContextAsync();
                    // Task.Delay with an infinite time finishes only on cancellation, so WhenAny
                    // returns it only then; the exception thrown here is caught below and becomes
                    // an error response.
                    if (await Task.WhenAny(contextTask, Task.Delay(Timeout.Infinite, _cancellationToken)) != contextTask)
                    {
                        throw new OperationCanceledException("The sign-in in the browser was not completed in time.", _cancellationToken);
                    }
                    var context = await contextTask;
                    query = context.Request.Url.Query;
                    await WriteClosePage(context.Response);
                }

                var parameters = ParseQuery(query);
                // An error parameter, a state other than the one sent, or a missing code all end
                // here. For example, "?error=access_denied" gives error "access_denied", while a
                // code with the wrong state gives "invalid_callback".
                if (parameters.ContainsKey("error") || Value(parameters, "state") != state || string.IsNullOrEmpty(Value(parameters, "code")))
                {
                    var error = Value(parameters, "error") ?? "invalid_callback";
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { error, error_description = Value(parameters, "error_description") });
                    // A synthetic 400 with a JSON body gives the caller the same TokenResponse
                    // shape as an error from the token endpoint.
                    return await ProtocolResponse.FromHttpResponseAsync<TokenResponse>(
                        new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
                }

                using (var client = new HttpClient())
                {
                    var request = new AuthorizationCodeTokenRequest
                    {
                        Address = Authority + "/connect/token",
                        ClientId = _clientId,
                        ClientSecret = _clientSecret,
                        Code = parameters["code"],
                        RedirectUri = redirectUri,
                        CodeVerifier = Code.CodeVerifier,
                    };
                    request.Parameters.Add("client_type", _clientType);
                    return await client.RequestAuthorizationCodeTokenAsync(request, _cancellationToken);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Browser sign-in failed");
                return ProtocolResponse.FromException<TokenResponse>(ex, ex.Message);
            }
        }

        private async Task WriteClosePage(HttpListenerResponse response)
        {
            // The labels come HTML-encoded from the caller.
            var page = $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{_closePageLabel.TitlePage}</title></head>" +
                       $"<body><h1>{_closePageLabel.Title}</h1><p>{_closePageLabel.Message}</p></body></html>";
            var bytes = Encoding.UTF8.GetBytes(page);
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            // Closing the output stream completes the response, so the browser stops loading and
            // shows the page.
            response.OutputStream.Close();
        }

        private static void OpenBrowser(string url)
        {
            try
            {
                // UseShellExecute hands the URL to the system's default handler; outside Unix, a
                // failure here reaches the catch of AuthenticateAsync.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Win32Exception) when (System.Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono has no URL handler of its own: the desktop's opener is asked directly.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false });
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            // "?code=a%2Fb&state=x+y" gives code "a/b" and state "x y", since "+" becomes a space
            // only in values. A pair without "=" maps to an empty value, and an empty query gives
            // an empty dictionary. A repeated key makes ToDictionary throw, which is reported as
            // an error response.
            return query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
        }

        private static string Value(Dictionary<string, string> parameters, string key)
        {
            // Returning null for an absent key keeps it apart from a key that is present with an
            // empty value.
            return parameters.TryGetValue(key, out var value) ? value : null;
        }

        private static int GetFreePort()
        {
            // Port 0 lets the system assign a free loopback port; the listener is stopped at once
            // so HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
