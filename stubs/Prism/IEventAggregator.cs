// Small stand-in for Prism's IEventAggregator (Prism is not served here): the add-in only names the type.
namespace Prism.Events
{
    /// <summary>
    /// Named by a field of SearchCasesViewModel; the add-in publishes through IMessageBroker instead.
    /// </summary>
    public interface IEventAggregator
    {
    }
}
