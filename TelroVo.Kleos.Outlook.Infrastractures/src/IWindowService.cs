/*
 * Abstraction with a single Close call for a window.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IWindowService
    {
        void Close();
    }
}
