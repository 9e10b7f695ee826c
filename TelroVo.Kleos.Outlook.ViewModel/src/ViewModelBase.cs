using Prism.Mvvm;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Base of the view models that are not pages (tree nodes, attachments, questions): change
    /// notification only.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
    }
}
