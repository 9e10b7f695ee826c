/*
 * General infrastructure exception with no extra state; the constructors pass an optional message
 * and inner exception to System.Exception unchanged.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class InfrastracturesException : System.Exception
    {
        public InfrastracturesException()
        { }

        public InfrastracturesException(string Message) : base(Message)
        {
        }

        public InfrastracturesException(string Message, System.Exception e) : base (Message, e)
        {
        }
    }
}
