/*
 * Uploads a mail message or an attachment from a file path together with its metadata, and asks
 * whether a mail with a given unique id is already stored. Both upload methods first reload a
 * stream-length limit from the state persister. That value decides which PostFileAsync overload
 * runs: with the limit when it is non-zero, without it when it is zero. The duplicate check is a
 * separate post of the id string, so callers decide whether to run it before an upload.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class MailService : BaseAuthenticationService, IMailService
    {
        IStatePersister _statePersister;
        /// <summary>
        /// Overwritten at the start of each upload from the persisted "MaxStreamLength" entry. A
        /// changed setting therefore applies from the next upload on.
        /// </summary>
        private long MaxStreamLength;
        public MailService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                               : base(statePersister, restUriEnvironment)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// Store mail
        /// </summary>
        /// <param name="mailItem"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<int> StoreMailMessage(MailItemInfo mailItem, CancellationToken cancellationToken)
        {          
            MaxStreamLength = _statePersister.Load<long>("MaxStreamLength");
            // Zero selects the overload without a length argument. Any non-zero value is passed
            // through as the limit.
            if (MaxStreamLength != 0)
                return await PostFileAsync<int, MailItemInfo>("/FileManager/StoreMailMessage/", mailItem.MailItemWrappedInfo.Path, mailItem, cancellationToken, MaxStreamLength);
            else
                return await PostFileAsync<int, MailItemInfo>("/FileManager/StoreMailMessage/", mailItem.MailItemWrappedInfo.Path, mailItem, cancellationToken);
        }

        /// <summary>
        /// Store attachemnt
        /// </summary>        
        /// <param name="dto"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> StoreDocument(AttachmentsInfo dto, CancellationToken cancellationToken)         
        {         
            MaxStreamLength = _statePersister.Load<long>("MaxStreamLength");
            if (MaxStreamLength != 0)
                return await PostFileAsync<bool, AttachmentsInfo>("/FileManager/StoreDocument/", dto.Path, dto, cancellationToken, MaxStreamLength);
            else
                return await PostFileAsync<bool, AttachmentsInfo>("/FileManager/StoreDocument/", dto.Path, dto, cancellationToken);
        }

        public async Task<bool> CheckMailAlreadySaved(string emailUniqueID, CancellationToken cancellationToken)
        {
            // The unique id string itself is the request body. The reply tells whether a mail with
            // that id is already stored.
            return await PostWKAsync<bool>("/FileManager/CheckMailAlreadySaved", emailUniqueID, cancellationToken);
        }
    }
}
