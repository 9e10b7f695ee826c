/*
 * Exception with no state of its own; every constructor only passes its optional message and inner
 * exception on to System.Exception.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class StoreFailedException : System.Exception
    {
        public StoreFailedException()
        {
        }

        public StoreFailedException(string Message) : base(Message)
        {
        }

        public StoreFailedException(string Message, System.Exception e) : base (Message, e)
        {
        }
    }
}
