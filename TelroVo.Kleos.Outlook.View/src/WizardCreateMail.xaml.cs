using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Interaction logic for WizardCreateMail.xaml
    /// </summary>
    public partial class WizardCreateMail : UserControl
    {
        public WizardCreateMail()
        {
			// Loads WizardCreateMail.xaml; the markup declares no named elements to assign.
			InitializeComponent();
        }
    }
}
