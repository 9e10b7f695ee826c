using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per SearchFolders.xaml
    /// </summary>
    public partial class SearchFolders : UserControl
    {
        public SearchFolders()
        {
            // Loads SearchFolders.xaml and assigns GridSearchFolders before any field use.
            InitializeComponent();
        }
    }
}
