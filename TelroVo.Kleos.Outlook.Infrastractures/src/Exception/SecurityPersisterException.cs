/*
 * Exception that adds nothing to System.Exception. It has parameterless, message, and
 * message-with-inner-exception constructors, so callers can catch it by type.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class SecurityPersisterException:System.Exception
    {
        public SecurityPersisterException()
        { }

        public SecurityPersisterException(string Message) : base(Message)
        {
        }

        public SecurityPersisterException(string Message, System.Exception exception) : base(Message, exception)
        {
        }
    }
}
