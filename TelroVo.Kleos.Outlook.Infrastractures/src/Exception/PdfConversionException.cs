/*
 * Exception with no state of its own; its constructors pass an optional message and inner
 * exception straight to System.Exception.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures.Exception
{
    public class PdfConversionException : System.Exception
    {
        public PdfConversionException()
        {
        }

        public PdfConversionException(string Message) : base(Message)
        {
        }

        public PdfConversionException(string Message, System.Exception e) : base (Message, e)
        {
        }
    }
}
