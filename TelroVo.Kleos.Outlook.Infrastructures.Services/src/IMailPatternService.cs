/*
 * Searches templates by key or lists recent ones, then compiles a template into a
 * MailItemWizardInfo. Every call is asynchronous and takes a cancellation token.
 */
using System.Collections.Generic;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface IMailPatternService
    {
        System.Threading.Tasks.Task<IEnumerable<TemplateInfo>> GetTemplates(string searchKey, System.Threading.CancellationToken cancellationToken);
        
        System.Threading.Tasks.Task<IEnumerable<TemplateInfo>> GetRecentTemplates(System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<MailItemWizardInfo> CompileDocument(int templateId, int caseId, bool isCommon, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// This overload takes an already built MailItemWizardInfo instead of separate template id,
        /// case id and common flag.
        /// </summary>
        System.Threading.Tasks.Task<MailItemWizardInfo> CompileDocument(MailItemWizardInfo mailItem, System.Threading.CancellationToken cancellationToken);
    }
}
