/*
 * Exception with only a parameterless constructor, so it carries no message, inner exception or
 * extra data.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class InternetConnectionException : System.Exception
    {
        public InternetConnectionException()
        { }
    }
}
