/*
 * Exception for authentication failures; its settable ErrorCode defaults to Unexpected (0) when
 * the thrower leaves it unset.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class AuthException : System.Exception
    {
        public ErrorCode ErrorCode { get; set; }

        public AuthException()
        { 
        }

        public AuthException(string Message) : base(Message)
        {
        }

        public AuthException(string Message, System.Exception e) : base (Message, e)
        {
        }
    }
}
