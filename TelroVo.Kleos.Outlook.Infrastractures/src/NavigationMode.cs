using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{   
    /// <summary>
    /// Flags that can be combined, for example Ghost | NoLoadData.
    /// </summary>
    [System.Flags]
    public enum NavigationMode
    {
        Default = 0x0000,
        Ghost = 0x0001,
        Clear = 0x0002,
        NoLoadData = 0x0004,
        /// <summary>Clears the history without keeping the new page as its root.</summary>
        New = 0x0008,
        // Names the callers use for the same modes.
        None = Default,
        Back = Default,
        Reset = Clear,
        ClearHistory = Clear,
        ChangeClean = Clear,
        Refresh = Clear,
        CloseAndContinueWith = NoLoadData
    }
}
