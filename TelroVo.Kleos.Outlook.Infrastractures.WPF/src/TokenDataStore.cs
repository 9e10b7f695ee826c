/*
 * Stores tokens in the state persister under keys prefixed with TokenDataStore_, mapping every key
 * that starts with servicedesk or support to one shared entry.
 */
using System;

using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public class TokenDataStore : ITokenDataStore
    {
        private readonly IStatePersister _statePersister;
        public TokenDataStore(IStatePersister statePersister)
        {
            _statePersister = statePersister;
        }

        public void StoreToken<T>(T token, string key)
        {
            // Goes through the persister's save, so the token is encrypted and the file rewritten
            // at once.
            _statePersister.save<T>(token, GetKey(key));
        }

        public T GetToken<T>(string key)
        {
            return _statePersister.Load<T>(GetKey(key));
        }

        public void Delete(string key)
        {
            _statePersister.Delete(GetKey(key));
        }

        public bool ContainKey(string key)
        {
            return _statePersister.ContainKey(GetKey(key));
        }

        private string GetKey(string key)
        {
            // Case-insensitive prefix test: ServiceDesk-EU and Support both map to
            // TokenDataStore_support, mail to TokenDataStore_mail; a null or empty key becomes
            // TokenDataStore_ alone.
            if (!String.IsNullOrEmpty(key) && (key.ToLower().StartsWith("servicedesk") || key.ToLower().StartsWith("support")))
                return "TokenDataStore_" + "support";
            else
                return "TokenDataStore_" + key;
        }
    }
}
