using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Menu.xaml
    /// </summary>
    public partial class Menu : UserControl
    {
        public Menu()
        {
            // Loads Menu.xaml and assigns GridMenu before any field use.
            InitializeComponent();
        }
    }
}
