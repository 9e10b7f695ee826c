using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;

using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Mail pattern service to handle mail pattern handling data
    /// </summary>
    
    public class MailPatternService : BaseAuthenticationService, IMailPatternService
    {
        IStatePersister _statePersister;

        public MailPatternService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
            : base(statePersister,restUriEnvironment)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// It compile a template by using a mailItem contained data
        /// </summary>
        public async Task<MailItemWizardInfo> CompileDocument(int templateId, int caseId, bool isCommon, CancellationToken cancellationToken)
        {
            // The ids and the flag go in the query string with no body; the bool is formatted as
            // "True" or "False".
            return await PostWKAsync<MailItemWizardInfo>(string.Format("/TemplateManager/CompileDocument?caseId={0}&templateId={1}&isCommonTemplate={2}", caseId, templateId, isCommon), null, cancellationToken);
        }

        /// <summary>
        /// It compile a MailItemWizardInfo
        /// </summary>
        public async Task<MailItemWizardInfo> CompileDocument(MailItemWizardInfo mailItem, CancellationToken cancellationToken)
        {
            // This uses the same endpoint as the overload above, but the data travels in the
            // request body with no query string.
            return await PostWKAsync<MailItemWizardInfo>("/TemplateManager/CompileDocument", mailItem, cancellationToken);
        }

        /// <summary>
        /// It get recents templates as a TemplateInfo enumeration
        /// </summary>
        public async Task<IEnumerable<TemplateInfo>> GetRecentTemplates(CancellationToken cancellationToken)
        {
            // The count requested is fixed at four items.
            return await GetAsync<IEnumerable<TemplateInfo>>("/TemplateManager/GetLRUTemplates?numberItems=4", cancellationToken);
        }

        /// <summary>
        /// Method to get all the templates availables on the server environment 
        /// </summary>
        public async Task<IEnumerable<TemplateInfo>> GetTemplates(string searchKey, CancellationToken cancellationToken)
        {
            // A null searchKey is sent as an empty key, and the value is URL-encoded.
            return await GetAsync<IEnumerable<TemplateInfo>>($"/TemplateManager/GetTemplates?searchKey=" + WebUtility.UrlEncode(searchKey ?? string.Empty), cancellationToken);

        }
    }
}
