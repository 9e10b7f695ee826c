/*
 * Holds three text values, Title, TitlePage and Message, with no behavior of its own.
 */
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class  ClosePageLabel
    {        
        public string Title { get; set; }

        public string TitlePage { get; set; }
        public string Message { get; set; }
        
    }
}
