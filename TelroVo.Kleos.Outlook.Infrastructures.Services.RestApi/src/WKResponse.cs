/*
 * Envelope holding a success flag, error code and message, and the typed content on success.
 */
namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{ 
    public class WKResponse<T>
    {
        public bool IsSuccess { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public T Content { get; set; }
    }
}
