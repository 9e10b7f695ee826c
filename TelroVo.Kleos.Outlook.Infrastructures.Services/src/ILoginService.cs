using TelroVo.Core.Outlook.Model;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// There are two sign-in paths: LoginUser with explicit credentials and a law firm, and
    /// LoginWeb with Windows authentication. Both return a WkContext. LogOff returns an untyped
    /// object.
    /// </summary>
    public interface ILoginService
    {
        /// <summary>
        /// Login user
        /// </summary>
        System.Threading.Tasks.Task<WkContext> LoginUser(string username, string password, string lawfirm, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// raise the log off operation
        /// </summary>
        System.Threading.Tasks.Task<object> LogOff(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Get all the supported languages
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<LanguageInfo>> GetLanguages(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Check if user is authorized for document creation operations
        /// </summary>
        System.Threading.Tasks.Task<bool> IsAuthorizedToCreateDocuments(System.Threading.CancellationToken cancellationToken);
    
        /// <summary>
        /// Login user using windows authentication
        /// </summary>
        /// <param name="isAutoLogin">Indicate auto login from the browser</param>
        System.Threading.Tasks.Task<WkContext> LoginWeb(bool isAutoLogin, System.Threading.CancellationToken cancellationToken);
    }
   
}
