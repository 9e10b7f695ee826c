using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.ViewModel;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login
    {
        /// <summary>
        /// The UserControl base type comes from Login.xaml, not this declaration.
        /// </summary>
        public Login()
        {
            InitializeComponent();
        }
    }
}
