using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per BookActivity.xaml
    /// </summary>
    public partial class BookActivity : System.Windows.Controls.UserControl
    {
        public BookActivity()
        {
            // Loads BookActivity.xaml and assigns GridBookActivity before any field use.
            InitializeComponent();
        }

    }
}
