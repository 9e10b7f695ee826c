// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: the event delegates and the two event interfaces. ApplicationEvents_11_ItemSendEventHandler comes from
// the linked first-commit file. As in Outlook, Explorer and Inspector raise Close through an event interface
// (ExplorerEvents_10_Event, InspectorEvents_10_Event), because both also have a Close method:
//     ((InspectorEvents_10_Event)inspector).Close += OnClose;
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);

    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public delegate void ExplorerEvents_10_CloseEventHandler();

    public delegate void InspectorEvents_10_CloseEventHandler();

    public delegate void NavigationPaneEvents_12_ModuleSwitchEventHandler(NavigationModule CurrentModule);

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    /// <summary>Raised by Explorer.Close().</summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>Raised by Inspector.Close(OlInspectorClose).</summary>
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }
}
