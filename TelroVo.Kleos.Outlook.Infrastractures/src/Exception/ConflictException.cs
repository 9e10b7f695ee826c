/*
 * Exception for conflicts; its three constructors only pass an optional message and inner
 * exception to System.Exception and add no state.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class ConflictException : System.Exception
    {
        public ConflictException()
        {
        }

        public ConflictException(string Message) : base(Message)
        {
        }

        public ConflictException(string Message, System.Exception e) : base(Message, e)
        {
        }
    }
}
