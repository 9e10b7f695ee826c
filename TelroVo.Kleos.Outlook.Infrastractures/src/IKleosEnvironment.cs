/*
 * Named server environment with its Uri and a default flag.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IKleosEnvironment
    {
        string Name { get; set; }
        string Uri { get; set; }
        bool IsDefault { get; set; }
    }
}
