/*
 * Exception with a plain int ErrorCode rather than the ErrorCode enum, so any numeric response
 * code can be stored.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class WKResponseException : System.Exception
    {
        public int ErrorCode { get; set; }

        public WKResponseException() : base()
        { }

        public WKResponseException(string message) : base(message)
        { }

        /// <summary>
        /// The inner exception must derive from SystemException.
        /// </summary>
        public WKResponseException(string message, System.SystemException innerException) : base(message, innerException)
        { }
    }
}
