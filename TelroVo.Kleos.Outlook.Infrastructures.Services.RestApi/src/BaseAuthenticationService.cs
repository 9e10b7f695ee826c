/*
 * Sends the signed-in user's REST requests through one Polly policy wrap, which is an outer memory
 * cache around an inner retry. Each request method loads the user from the state persister and
 * fails at once when none is stored. It then builds a Context whose OperationKey is the relative
 * URI and resolves base URIs through IRestUriEnvironment inside the delegate that the policy runs.
 * Calls that return an envelope go through ExecuteResponseAsync, which turns a failed envelope
 * into a WKResponseException. GET calls record their cache keys under the calling member's name,
 * so the ICacheAbleService members can later drop one group of entries or clear the whole default
 * cache.
 */
using Polly;
using Polly.Caching;
using Polly.Caching.MemoryCache;
using Polly.Wrap;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class BaseAuthenticationService : ICacheAbleService
    {
        protected const string TOKEN_ENDPOINT = "/connect/token";
        /// <summary>
        /// Static, so every instance shares one lock even though each instance has its own _keys
        /// list; it guards adding to and removing from that list.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Outer cache and inner retry, built once in the constructor; subclasses reach it through
        /// ExecuteAsync or through its Outer property.
        /// </summary>
        protected AsyncPolicyWrap _policy;
        private readonly IStatePersister _statePersister;
        private readonly IRestUriEnvironment _restUriEnvironment;
        /// <summary>
        /// Pairs of group name and cache key. One is added on every GetAsync and GetStreamAsync
        /// call, so the same pair can appear several times.
        /// </summary>
        private List<CacheAccessoKeyStorage> _keys;

        public BaseAuthenticationService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
        {
            _statePersister = statePersister;
            _restUriEnvironment = restUriEnvironment;
            _keys = new List<CacheAccessoKeyStorage>();
            // Cache policy is for the user group
            // Retry is for  retrying only service
            MemoryCacheProvider memoryCacheProvider = new MemoryCacheProvider(System.Runtime.Caching.MemoryCache.Default);
            // A lost connection or a timeout is tried again after 1, 2 and 3 seconds; any other
            // failure is converted by ManageApiException and thrown at once.
            var retryPolicy = Policy.Handle<Exception>(ex =>
                {
                    // InternetConnectionException is the only type retried. With three waits a
                    // call runs at most four times and pauses 6 seconds in all; after that the
                    // last such exception is rethrown unchanged.
                    if (ex is InternetConnectionException)
                        return true;
                    throw ManageApiException(ex);
                })
                .WaitAndRetryAsync(new[] {
                    TimeSpan.FromSeconds(1),  TimeSpan.FromSeconds(2),  TimeSpan.FromSeconds(3)
                },
                (exception, timeSpan) =>
                {
                    // Logged once for each retried attempt, so at most three times per call.
                    Log.Error(exception, $" polly retry exception {exception.Message}");
                });
            // ContextualTtl takes the time to live from each call's Context. Polly's default cache
            // key is the Context's OperationKey, which here is the relative URI. The empty
            // delegate ignores cache errors.
            var cachePolicy = Policy.CacheAsync(memoryCacheProvider, new ContextualTtl(), (context, cachekey, ex) => { });
            // Wrapping puts the cache outside the retry, so a cache hit skips every attempt and
            // only the final result of the retries reaches the cache.
            _policy = cachePolicy.WrapAsync(retryPolicy);
        }

        /// <summary>
        /// Runs a call through the full wrap and returns its result as it is, with no envelope
        /// check.
        /// </summary>
        protected Task<T> ExecuteAsync<T>(Func<Context, Task<T>> func, Context context)
        {
            return _policy.ExecuteAsync(func, context);
        }

        /// <summary>
        /// Unwraps the envelope. A failed envelope becomes a WKResponseException carrying the
        /// server code, and this happens after the cache policy, so a cached failed envelope keeps
        /// throwing until its entry is removed. A policy given in place of the wrap runs the call.
        /// </summary>
        protected async Task<T> ExecuteResponseAsync<T>(Func<Context, Task<WKResponse<T>>> func, Context context, IAsyncPolicy policy = null)
        {
            WKResponse<T> response = await (policy ?? _policy).ExecuteAsync(func, context);
            if (response.IsSuccess)
            {
                return response.Content;
            }
            else
            {
                throw new WKResponseException(response.ErrorMessage) { ErrorCode = response.ErrorCode };
            }
        }
        /// <summary>
        /// Builds a new WkContext from the login state persisted under the name ILoginViewModel,
        /// copying five of the user's fields. It returns null when nothing is stored or the stored
        /// state has no user.
        /// </summary>
        private WkContext GetContext()
        {
            // Utente autenticato 
            var loadedContext = _statePersister.Load<LoginPersisterState>(nameof(ILoginViewModel))?.User;
            if (loadedContext != null)
                return new WkContext()
                {
                    ClientType = loadedContext.ClientType,
                    ContextId = loadedContext.ContextId,
                    SessionID = loadedContext.SessionID,
                    Site = loadedContext.Site,
                    UserName = loadedContext.UserName
                };
            // Reached only when no user was loaded, so this returns null.
            return loadedContext;
        }
        /// <summary>
        /// Posts body to RestBaseUri/relativeUri and expects a WKResponse envelope, which
        /// ExecuteResponseAsync unwraps. Both base URIs are awaited inside the delegate, so each
        /// retry attempt resolves them again.
        /// </summary>
        protected async Task<T> PostWKAsync<T>(string relativeUri, object body, CancellationToken token, IDictionary<string, string> headers = null, TokenInfoRequest tokenInfoRequest = null)
        {
            var wkContext = GetContext();
            if (wkContext == null)
            {
                // Thrown inside an async method, so it surfaces through the returned Task rather
                // than at the call.
                throw new Exception("Not authenticated user");
            }
            return await ExecuteResponseAsync<T>(async _ => 
                                                await BaseProvider.PostAsync<WKResponse<T>>(
                                                        AuthenticationHelper.GetBaseClient( 
                                                                        await _restUriEnvironment.AuthenticationBaseUri(wkContext, token), 
                                                                        _statePersister, 
                                                                        token, 
                                                                        tokenInfoRequest),
                                                    $"{await _restUriEnvironment.RestBaseUri(wkContext, token)}/{relativeUri}", 
                                                        body, 
                                                        token, 
                                                        AuthenticationHelper.GetHeadersContext(headers, wkContext)),
                                                new Context(relativeUri, new Dictionary<string, object>() { { "user", wkContext.UserName } }));
        }

        /// <summary>
        /// Same flow as PostWKAsync, except the base URI is OfficeAddin and the body is read as T
        /// through ExecuteAsync, so no envelope is checked.
        /// </summary>
        protected async Task<T> PostAsync<T>(string relativeUri, object body, CancellationToken token, IDictionary<string, string> headers = null, TokenInfoRequest tokenInfoRequest = null)
        {
            var wkContext = GetContext();
            if (wkContext == null)
            {
                throw new Exception("Not authenticated user");
            }
            return await ExecuteAsync<T>(async _ => 
                                        await BaseProvider.PostAsync<T>(AuthenticationHelper.GetBaseClient(
                                                            await _restUriEnvironment.AuthenticationBaseUri(wkContext, token), 
                                                            _statePersister, 
                                                            token, 
                                                            tokenInfoRequest),
                                                            $"{await _restUriEnvironment.OfficeAddin(wkContext, token)}/{relativeUri}", body,
                                                            token,
                                                            AuthenticationHelper.GetHeadersContext(headers, wkContext)),
                                         new Context(relativeUri, new Dictionary<string, object>() { { "user", wkContext.UserName } }));
        }

        /// <summary>
        /// Uploads filename with metaData to RestBaseUri/relativeUri; MaxStreamLength and the
        /// headers are passed to BaseProvider as they are.
        /// </summary>
        protected async Task<T> PostFileAsync<T, TMetaData>(string relativeUri, string filename, TMetaData metaData, CancellationToken token, long? MaxStreamLength = null, IDictionary<string, string> headers = null)
                where TMetaData : class
        {
            var wkContext = GetContext();
            if (wkContext == null)
            {
                throw new Exception("Not authenticated user");
            }
            // An upload deletes its file whatever the outcome, so it can't be tried again: only the
            // outer cache policy runs it, not the retry.
            return await ExecuteResponseAsync<T>(async _ => 
                                        await BaseProvider.PostFileAsync<WKResponse<T>, TMetaData>(
                                            AuthenticationHelper.GetBaseClient(await _restUriEnvironment.AuthenticationBaseUri(wkContext, token), _statePersister, token),
                                            $"{await _restUriEnvironment.RestBaseUri(wkContext, token)}/{relativeUri}", filename, metaData, token, MaxStreamLength, AuthenticationHelper.GetHeadersContext(headers, wkContext)),
                                            new Context(relativeUri, new Dictionary<string, object>() { { "user", wkContext.UserName } }), (IAsyncPolicy)_policy.Outer);
        }
        /// <summary>
        /// memberName defaults to the calling method name and becomes the group under which this
        /// key can later be removed through RemoveEntryFromCache.
        /// </summary>
        protected Task<T> GetAsync<T>(string relativeUri, CancellationToken token, IDictionary<string, string> headers = null, bool noCache = false, [CallerMemberName] string memberName = "")
        {
            // This method isn't async, so a missing user throws straight from the call rather than
            // through a Task.
            var wkContext = GetContext();
            if (wkContext == null)
            {
                throw new Exception("Not authenticated user");
            }
            Context context = new Context(relativeUri, new Dictionary<string, object>() { { "user", wkContext.UserName } });
            // The key is recorded before the request runs, so it is listed even when the call
            // fails and nothing is cached.
            lock (_lockObject)
                _keys.Add(new CacheAccessoKeyStorage(memberName, context.OperationKey));
            // The Context of the attempt and noCache are also handed to the request itself.
            return ExecuteResponseAsync<T>(async _ => await BaseProvider.GetWKAsyncRequest<T>(AuthenticationHelper.GetBaseClient(await _restUriEnvironment.AuthenticationBaseUri(wkContext, token), _statePersister, token),
                                                     $"{await _restUriEnvironment.RestBaseUri(wkContext, token)}/{relativeUri}", token, _, AuthenticationHelper.GetHeadersContext(headers, wkContext), noCache), context);
        }
        /// <summary>
        /// Checks the user and records the key as GetAsync does, but returns the stream through
        /// ExecuteAsync with no envelope.
        /// </summary>
        protected Task<System.IO.Stream> GetStreamAsync(string relativeUri, CancellationToken token, IDictionary<string, string> headers = null, [CallerMemberName] string memberName = "")
        {
            var wkContext = GetContext();
            if (wkContext == null)
            {
                throw new Exception("Not authenticated user");
            }
            Context context = new Context(relativeUri, new Dictionary<string, object>() { { "user", wkContext.UserName } });
            lock (_lockObject)
                _keys.Add(new CacheAccessoKeyStorage(memberName, context.OperationKey));
            return ExecuteAsync<System.IO.Stream>(async _ => await BaseProvider.GetAsyncStreamRequest(AuthenticationHelper.GetBaseClient(await _restUriEnvironment.AuthenticationBaseUri(wkContext, token), _statePersister, token),
                                                     $"{await _restUriEnvironment.RestBaseUri(wkContext, token)}/{relativeUri}", token, AuthenticationHelper.GetHeadersContext(headers, wkContext)), context);
        }
        /// <summary>
        /// Logs ex, then returns the listed application, cancellation and connection exceptions
        /// unchanged. Any other type becomes an InfrastracturesException that carries only the
        /// message. It returns the exception rather than throwing it, and the retry predicate
        /// throws what it gets back.
        /// </summary>
        protected Exception ManageApiException(Exception ex)
        {
            Log.Error(ex, ex.Message);
            if (ex is AuthException || ex is WKResponseException || ex is OperationCanceledException || ex is InvalidConfigurationExcepiton || ex is OldVersionException ||
                 ex is InternetConnectionException || ex is StoreFailedException || ex is UnsupportedHTMLException || ex is ConflictException)
                return ex;
            return new InfrastracturesException(ex.Message);
        }
        void ICacheAbleService.RemoveEntryFromCache(string key)
        {
            lock(_lockObject)
            {
                // A deferred query over _keys: Any and the loop read it before RemoveAll edits the
                // list. A repeated key just removes an entry that is already gone.
                var keysToDelete = _keys.Where(k => k.GroupName == key).Select(k => k.Parameters);
                if (keysToDelete.Any())
                {
                    foreach (var k in keysToDelete)
                    {
                        // Uses the same process-wide default cache the provider was built on,
                        // keyed by the OperationKey the cache policy used.
                        System.Runtime.Caching.MemoryCache.Default.Remove(k);
                    }
                    _keys.RemoveAll(k => k.GroupName == key);
                    Log.Verbose($"remove elements with grouspNam; {key}");
                }
            }
        }

        /// <summary>
        /// Removes every entry of MemoryCache.Default, including entries other services stored
        /// there; _keys is left as it is.
        /// </summary>
        void ICacheAbleService.Invalidate()
        {
            foreach (var k in System.Runtime.Caching.MemoryCache.Default)
                System.Runtime.Caching.MemoryCache.Default.Remove(k.Key);
        }
        /// <summary>
        /// A read-only view over the live list, so it shows later additions and removals.
        /// </summary>
        IReadOnlyCollection<CacheAccessoKeyStorage> ICacheAbleService.Keys => _keys.AsReadOnly();
    }
}
