/*
 * Two-way conversion between plain strings and encrypted strings.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IEncryptData
    {
        string DecryptStringFromBytes(string encryptedData);
        string EncryptStringToBytes(string data);
    }
}
