/*
 * Exception that must be built with a message, since it has no parameterless constructor.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class InvalidConfigurationExcepiton : System.Exception
    {
        public InvalidConfigurationExcepiton(string Message) : base(Message)
        {
        }
    }
}
