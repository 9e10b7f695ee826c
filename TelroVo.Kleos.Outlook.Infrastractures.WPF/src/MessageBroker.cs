using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    /// <summary>
    /// Delivers each payload to the handlers subscribed under the same event type, in the order
    /// they subscribed, on the publishing thread.
    /// </summary>
    public class MessageBroker : IMessageBroker
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Publish<T, Y>(Y value)
        {
            Action<Y>[] handlers;
            lock (_lock)
            {
                if (!_handlers.TryGetValue(typeof(T), out var list))
                    return;
                // A copy, so a handler may subscribe or unsubscribe while the payload is delivered.
                handlers = list.OfType<Action<Y>>().ToArray();
            }
            foreach (var handler in handlers)
                handler(value);
        }

        public IDisposable Subscribe<T, Y>(Action<Y> action)
        {
            lock (_lock)
            {
                if (!_handlers.TryGetValue(typeof(T), out var list))
                    _handlers[typeof(T)] = list = new List<Delegate>();
                list.Add(action);
            }
            return new Subscription(() => UnSubscribe<T, Y>(action));
        }

        /// <summary>
        /// Removes one subscription of an equal delegate (same target and method), so a method group
        /// given again matches the one subscribed.
        /// </summary>
        public void UnSubscribe<T, Y>(Action<Y> action)
        {
            lock (_lock)
            {
                if (_handlers.TryGetValue(typeof(T), out var list))
                    list.Remove(action);
            }
        }

        private sealed class Subscription : IDisposable
        {
            private Action _unsubscribe;

            public Subscription(Action unsubscribe)
            {
                _unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
            }
        }
    }
}
