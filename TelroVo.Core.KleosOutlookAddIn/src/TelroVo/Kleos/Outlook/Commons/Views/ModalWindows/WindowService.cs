using System;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.Commons.Views.ModalWindows
{
    /// <summary>
    /// Lets a page close the window that shows it (the detached window).
    /// </summary>
    public class WindowService : IWindowService
    {
        private readonly Action _close;

        public WindowService(Action close)
        {
            _close = close;
        }

        public void Close()
        {
            _close();
        }
    }
}
