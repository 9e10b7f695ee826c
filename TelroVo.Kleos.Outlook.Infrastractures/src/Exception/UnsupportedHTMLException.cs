/*
 * Exception with no state of its own; callers can catch it by type, and it takes an optional
 * message and inner exception.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class UnsupportedHTMLException : System.Exception
    {
        public UnsupportedHTMLException()
        { }

        public UnsupportedHTMLException(string Message) : base(Message)
        {
        }

        public UnsupportedHTMLException(string Message, System.Exception e) : base (Message, e)
        {
        }
    }
}
