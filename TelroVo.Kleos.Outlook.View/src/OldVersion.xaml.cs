using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per OldVersion.xaml
    /// </summary>
    public partial class OldVersion : UserControl
    {
        public OldVersion()
        {
            // Loads OldVersion.xaml; the markup declares no named elements to assign.
            InitializeComponent();
        }
    }
}
