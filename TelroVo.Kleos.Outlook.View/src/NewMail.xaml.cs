/*
 * Code-behind for a WPF user control; all it does is load its XAML markup when constructed.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Commons;
using TelroVo.Kleos.Outlook.View.UserControls;
using Task = System.Threading.Tasks.Task;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Interaction logic for NewMail.xaml
    /// </summary>
    public partial class NewMail : UserControl
    {
          public NewMail()
        {
            // Builds the visual tree from NewMail.xaml.
            InitializeComponent();
        }
    }
}
