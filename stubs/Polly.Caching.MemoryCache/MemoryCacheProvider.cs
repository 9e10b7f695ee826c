// Stand-in for the Polly.Caching.MemoryCache package (not served for Polly 7): a Polly cache
// provider over System.Runtime.Caching's ObjectCache, with the members the add-in calls.
using System;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;

namespace Polly.Caching.MemoryCache
{
    public class MemoryCacheProvider : ISyncCacheProvider, IAsyncCacheProvider
    {
        private readonly ObjectCache _cache;

        public MemoryCacheProvider(ObjectCache memoryCache)
        {
            _cache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        }

        public (bool, object) TryGet(string key)
        {
            bool found = _cache.Contains(key);
            return (found, found ? _cache.Get(key) : null);
        }

        public void Put(string key, object value, Ttl ttl)
        {
            var policy = new CacheItemPolicy();
            if (ttl.SlidingExpiration)
                policy.SlidingExpiration = ttl.Timespan;
            else if (ttl.Timespan < TimeSpan.MaxValue)
                policy.AbsoluteExpiration = DateTimeOffset.UtcNow.Add(ttl.Timespan);
            _cache.Set(key, value, policy);
        }

        public Task<(bool, object)> TryGetAsync(string key, CancellationToken cancellationToken, bool continueOnCapturedContext)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(TryGet(key));
        }

        public Task PutAsync(string key, object value, Ttl ttl, CancellationToken cancellationToken, bool continueOnCapturedContext)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Put(key, value, ttl);
            return Task.CompletedTask;
        }
    }
}
