/*
 * Exception with no added state; it can be built with nothing, with a message, or with a message
 * and an inner exception.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class OldVersionException : System.Exception
    {
        public OldVersionException()
        {
        }

        public OldVersionException(string Message) : base(Message)
        {
        }

        public OldVersionException(string Message, System.Exception e) : base(Message, e)
        {
        }
    }
}
