/*
 * Error categories whose numbers, apart from Unexpected, match HTTP status codes.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public enum ErrorCode
    {
        Unexpected = 0,
        Unauthorized = 401,
        BadRequest = 400,
        Forbidden = 403,
    }
}
