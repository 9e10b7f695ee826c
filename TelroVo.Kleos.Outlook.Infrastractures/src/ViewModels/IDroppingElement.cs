/*
 * Drag-and-drop pair of the dragged source and its drop target, both untyped.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface IDroppingElement
    {
        object SourceItem { get; }
        object TargetItem { get; }
    }
}
