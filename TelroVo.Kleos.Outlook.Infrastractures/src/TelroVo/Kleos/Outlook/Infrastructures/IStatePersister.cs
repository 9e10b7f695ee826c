/*
 * Keyed persistence: save and Load objects by key, delete one key or all of them, and check for a
 * key.
 */
namespace TelroVo.Kleos.Outlook.Infrastructures
{
    public interface IStatePersister
    {
        void save<T>(T objectTopersist, string key);
        T Load<T>(string key);
        void Delete();
        void Delete(string key);
        bool ContainKey(string key);
    }
}
