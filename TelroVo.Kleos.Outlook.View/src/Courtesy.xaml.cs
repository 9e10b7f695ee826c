using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Courtesy.xaml
    /// </summary>
    public partial class Courtesy : UserControl
    {
        public Courtesy()
        {
            // Loads Courtesy.xaml; the markup declares no named elements to assign.
            InitializeComponent();
        }
    }
}
