using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Interaction logic for MailPattern.xaml
    /// </summary>
    public partial class MailPattern : UserControl
    {
        public MailPattern()
        {
            // Loads MailPattern.xaml and assigns GridMailPattern before any field use.
            InitializeComponent();
        }
    }
}
