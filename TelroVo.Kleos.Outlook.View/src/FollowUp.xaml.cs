using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per FollowUp.xaml
    /// </summary>
    public partial class FollowUp : System.Windows.Controls.UserControl
    {
        public FollowUp()
        {
            // Loads FollowUp.xaml and assigns GridAddFollowUp; call it before using fields.
            InitializeComponent();
        }
    }
}
