using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Task.xaml
    /// </summary>
    public partial class Task : System.Windows.Controls.UserControl
    {
        public Task()
        {
            // Loads Task.xaml and assigns GridNewTask before any field use.
            InitializeComponent();
        }
    }
}
