/*
 * Address lookups for the back end. ConfigurationBaseUris returns the configuration endpoints
 * synchronously. The authentication, REST, version, download and Office add-in values are resolved
 * asynchronously for a WkContext and take a CancellationToken. RefreshUri takes the same inputs
 * but returns no value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IRestUriEnvironment
    {
        IEnumerable<string> ConfigurationBaseUris();
        Task<string> AuthenticationBaseUri(WkContext context, System.Threading.CancellationToken cancellationToken);
        Task<string> RestBaseUri(WkContext  context, System.Threading.CancellationToken cancellationToken);
        Task<string> KleosVersion(WkContext context, System.Threading.CancellationToken cancellationToken);
        Task<string> KleosDownload(WkContext context, System.Threading.CancellationToken cancellationToken);
        Task<string> KleosServerDownload(WkContext context, System.Threading.CancellationToken cancellationToken);
        Task RefreshUri(WkContext context, CancellationToken cancellationToken);
        Task<string> OfficeAddin(WkContext context, CancellationToken cancellationToken);
    }
}
