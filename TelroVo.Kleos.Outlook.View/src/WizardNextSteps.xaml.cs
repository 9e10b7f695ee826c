using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per WizardNextSteps.xaml
    /// </summary>
    public partial class WizardNextSteps : UserControl
    {
        public WizardNextSteps()
        {
            // Loads WizardNextSteps.xaml and assigns GridWizardNextSteps before any field use.
            InitializeComponent();
        }
    }
}
