using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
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
                Code.Init();
                var redirectUri = _redirectUri ?? $"http://127.0.0.1:{GetFreePort()}/";
                var state = Guid.NewGuid().ToString("N");
                var authorizeUrl = new RequestUrl(Authority + "/connect/authorize").CreateAuthorizeUrl(_clientId, "code", _scope, redirectUri, state,
                    codeChallenge: Code.CodeChallenge, codeChallengeMethod: "S256");

                string query;
                using (var listener = new HttpListener())
                {
                    listener.Prefixes.Add(redirectUri);
                    listener.Start();
                    Log.Verbose("Open browser on {url}", authorizeUrl);
                    Process.Start(new ProcessStartInfo(authorizeUrl) { UseShellExecute = true });

                    var contextTask = listener.GetContextAsync();
                    if (await Task.WhenAny(contextTask, Task.Delay(Timeout.Infinite, _cancellationToken)) != contextTask)
                    {
                        throw new OperationCanceledException("The sign-in in the browser was not completed in time.", _cancellationToken);
                    }
                    var context = await contextTask;
                    query = context.Request.Url.Query;
                    await WriteClosePage(context.Response);
                }

                var parameters = HttpUtility.ParseQueryString(query);
                if (!string.IsNullOrEmpty(parameters["error"]) || parameters["state"] != state || string.IsNullOrEmpty(parameters["code"]))
                {
                    var error = parameters["error"] ?? "invalid_callback";
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { error, error_description = parameters["error_description"] });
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
            response.OutputStream.Close();
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
