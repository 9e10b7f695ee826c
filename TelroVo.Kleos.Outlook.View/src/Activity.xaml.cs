using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Activity.xaml
    /// </summary>
    public partial class Activity : System.Windows.Controls.UserControl
    {
        public Activity()
        {
            // Loads Activity.xaml; the markup declares no named elements to assign.
            InitializeComponent();
        }
    }
}
