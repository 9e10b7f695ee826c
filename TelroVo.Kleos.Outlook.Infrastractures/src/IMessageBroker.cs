/*
 * Publish/subscribe contract keyed by type T, carrying a payload of type Y; Subscribe returns an
 * IDisposable handle.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface IMessageBroker
    {
        void Publish<T,Y>(Y value);

        IDisposable Subscribe<T,Y>(Action<Y> action);
        void UnSubscribe<T, Y>(Action<Y> action);
    }
}
