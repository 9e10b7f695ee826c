/*
 * Resolves and holds the server values that a signed-in user's requests need: authentication
 * authority, REST base, Office add-in URL, version and download links. Each getter returns its
 * field unless that field is empty or the given context differs from the last one refreshed. In
 * either case RefreshUri looks up the site's configuration on the logged or configured authority
 * and fills all six fields at once. Configured authorities come from the environments section of
 * the application configuration.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class RestUriEnvironment : IRestUriEnvironment
    {
        private readonly IStatePersister _statePersister;
        /// <summary>
        /// Compares only session, site, user name and context id, so a change in any of these
        /// forces a refresh.
        /// </summary>
        private readonly static WkContextComparer comparer = new WkContextComparer();
        private static List<IKleosEnvironment> _environments;
        /// <summary>
        /// Context of the last successful refresh. It is static, so every instance compares against
        /// it, while the URI fields below belong to each instance.
        /// </summary>
        private static WkContext context;
        /// <summary>
        /// Has no leading slash, because RefreshUri makes the authority end in one before appending
        /// this.
        /// </summary>
        private const string TOKEN_ENDPOINT = "connect/token";

        private IEnumerable<string> _configurationBaseUris;
        private string _authenticationBaseUri;
        private string _restBaseUri;
        private string _kleosVersion;
        private string _kleosDownload;
        private string _kleosServerDownload;
        private string _officeAddinBffUrl;
        public RestUriEnvironment(IStatePersister statePersister)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// Reads the section once per instance. A single environment is used whether or not it is
        /// marked default; otherwise only the default ones are kept. For example, three entries
        /// with one default give that one URI, and none marked default give an empty sequence.
        /// </summary>
        public IEnumerable<string> ConfigurationBaseUris()
        {
            if (_configurationBaseUris == null)
            {
                _environments = (List<IKleosEnvironment>)ConfigurationManager.GetSection("environments");
                if (_environments.Count == 1)
                {
                    _configurationBaseUris = new List<string> { _environments[0].Uri };
                }
                else
                {
                    _configurationBaseUris = _environments.Where(e=>e.IsDefault).Select(x => x.Uri);
                }
            }

            return _configurationBaseUris;
        }
        /// <summary>
        /// Each getter follows this pattern: refresh on an empty field or a changed context, then
        /// return the field, which can still be empty after a refresh.
        /// </summary>
        public async Task<string> AuthenticationBaseUri(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_authenticationBaseUri) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _authenticationBaseUri;
        }
        public async Task RefreshUri(WkContext context, CancellationToken cancellationToken)
        {
            // An authority persisted at login takes precedence over the configured one.
            var loggedAuthority = _statePersister.Load<string>("LoggedAuthorityEndpoint");
            if (string.IsNullOrEmpty(loggedAuthority))
            {
                loggedAuthority = ConfigurationBaseUris().FirstOrDefault();
            }
            // Adds the trailing slash that both TOKEN_ENDPOINT and the api path are appended to.
            if(!loggedAuthority.EndsWith("/"))
            {
                loggedAuthority += "/";
            }
            Dictionary<string, string> urlInfos;
            try
            {
                // The site name is URL-encoded into the query, and the client is built against the
                // authority's token endpoint.
                urlInfos = await BaseProvider.GetAsyncRequest<Dictionary<string, string>>(AuthenticationHelper.GetBaseClient(loggedAuthority + TOKEN_ENDPOINT, _statePersister, cancellationToken),
                                $"{loggedAuthority}api/EnvConfiguration/GetBySiteName?layerName=oa&siteName={WebUtility.UrlEncode(context.Site)}", cancellationToken);
            }
            catch(System.Exception e)
            {
                // Any failure, cancellation included, becomes InvalidConfigurationExcepiton, and
                // the fields and context keep their previous values.
                Log.Verbose(e, "Invalid username or lawfirm");
                throw new InvalidConfigurationExcepiton(e.Message);
            }
            // A null or empty dictionary counts as no configuration.
            if (urlInfos != null && urlInfos.Count() > 0)
            {
                // A missing key leaves its field empty, so the matching getter calls RefreshUri
                // again on every call.
                this._authenticationBaseUri = urlInfos.ContainsKey("authorityv4_uri") ? urlInfos["authorityv4_uri"] : string.Empty;
                // API is appended to the raw base address with no separator, so an address ending
                // in a slash becomes that address followed by API; a missing key gives just API.
                this._restBaseUri = $"{(urlInfos.ContainsKey("baseaddress_uri") ? urlInfos["baseaddress_uri"] : string.Empty)}API";
                this._kleosVersion = urlInfos.ContainsKey("kfo_version") ? urlInfos["kfo_version"] : string.Empty;
                this._kleosDownload = urlInfos.ContainsKey("kfo_download") ? urlInfos["kfo_download"] : string.Empty;
                this._kleosServerDownload = urlInfos.ContainsKey("kfo_download_server") ? urlInfos["kfo_download_server"] : string.Empty;
                //URL to Office Addin BFF
                this._officeAddinBffUrl = urlInfos.ContainsKey("office_addin_bff_url") ? urlInfos["office_addin_bff_url"] : string.Empty;
                // Marked current only once its URIs are in place, so a failed refresh is tried
                // again on the next call.
                RestUriEnvironment.context = context;
            }
            else
            {
                Log.Verbose("No configuration retrieved");
                throw new InvalidConfigurationExcepiton("No configuration retrieved");
            }
        }

        public async Task<string> RestBaseUri(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_restBaseUri) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _restBaseUri;
        }

        public async Task<string> KleosVersion(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_kleosVersion) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _kleosVersion;
        }
        public async Task<string> KleosDownload(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_kleosDownload) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _kleosDownload;
        }

        public async Task<string> KleosServerDownload(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_kleosServerDownload) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _kleosServerDownload;
        }
        public async Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(_officeAddinBffUrl) || !comparer.Equals(context, RestUriEnvironment.context))
            {
                await RefreshUri(context, cancellationToken);
            }
            return _officeAddinBffUrl;
        }
    }
}
