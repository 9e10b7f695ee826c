/*
 * Lets a caller drop one cached entry by key, clear the whole cache, or read its keys.
 */
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public interface ICacheAbleService
    {
        void RemoveEntryFromCache(string key);
        void Invalidate();
        IReadOnlyCollection<CacheAccessoKeyStorage> Keys { get; }
    }
}
