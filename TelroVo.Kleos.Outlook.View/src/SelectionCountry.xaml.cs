using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per SelectionCountry.xaml
    /// </summary>
    public partial class SelectionCountry : UserControl
    {
        public SelectionCountry()
        {
            // Loads SelectionCountry.xaml; the markup declares no named elements to assign.
            InitializeComponent();
        }
    }
}
