/*
 * State shared by page view models: the user status, the current mail item, the persisted login
 * info, a cancellation token with invalidate and refresh calls, the languages and the country
 * code. Sending and updating mail go through it, and MailSent passes the mail in MailEventArgs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IEnviromentViewModel
    {
        UserStatus UserOpStatus { get; }
        MailItemInfo MailItem { get; }
        event EventHandler<MailEventArgs> MailSent;
        void SendMail(MailItemInfo mailItem, int caseID, int folderID);
        void UpdateMail(MailItemInfo mailItem);
        LoginPersisterState GetUserInfo();
        void SetUserInfo(LoginPersisterState userInfo);
        void ResetUserInfo();
        CancellationToken GetCancellationToken();
        void InvalidateCancellationToken();
        void RefreshCancellationToken();
        IEnumerable<LanguageInfo> Languages { get; set; }
        string CountryCode { get; }
        void SetCountryCode(String countryCode);
    }
}
