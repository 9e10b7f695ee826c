using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Tutorial.xaml
    /// </summary>
    public partial class Tutorial : UserControl
    {
        public Tutorial()
        {
            // Loads Tutorial.xaml and assigns GridTutorial before any field use.
            InitializeComponent();
        }
    }
}
