/*
 * Declares CourtesyStatus, which ICourtesyViewModel and IShellViewModel.NavigateToCourtesyView
 * use, along with a keyed token store contract and the fields of a token request.
 */
using System.ComponentModel.Design;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public enum CourtesyStatus
    {
        InvalitItem,
        MultimpleMailSelected,
        Unknown,
        GUIDE_SEND_AND_FILE,
        InlineResponse
    }

    public interface ITokenDataStore
    {
        void StoreToken<T>(T token, string key);
        T GetToken<T>(string key);
        void Delete(string key);
        bool ContainKey(string key);
    }

    public interface ITokenInfoRequest
    {

        /// <summary>
        /// The snake_case names match the OAuth 2.0 token request parameters, such as grant_type
        /// and client_id.
        /// </summary>
        string grant_type { get; set; }
        string username { get; set; }
        string password { get; set; }
        string client_id { get; set; }
        string client_secret { get; set; }
        string scope { get; set; }
    }
}
