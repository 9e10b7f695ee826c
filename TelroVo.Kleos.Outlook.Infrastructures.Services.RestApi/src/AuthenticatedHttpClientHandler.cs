/*
 * Message handler that fetches a token through the supplied function for every request already
 * carrying an Authorization header, and puts the token in that header under the same scheme.
 * Requests without the header pass through untouched. Each request is logged at verbose level
 * before it is sent.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    internal class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private readonly Func<Task<string>> GetTokenFunc;

        public AuthenticatedHttpClientHandler(Func<Task<string>> getToken)
        {
            if (getToken == null) throw new ArgumentNullException("getToken");
            GetTokenFunc = getToken;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = request.Headers.Authorization;
            if (authorization != null)
            {
                // The function is awaited on every authorized request, so any reuse of tokens is
                // up to it.
                var token = await GetTokenFunc.Invoke().ConfigureAwait(false);

                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(authorization.Scheme, token);
            }
            Log.Verbose($"Request to url {request.RequestUri}.");
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
