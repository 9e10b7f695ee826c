using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// Description tab of NewMail.xaml: the description the mail is filed with, from its DataContext, the new mail page.
    /// </summary>
    public partial class MailDescription : UserControl
    {
        public MailDescription()
        {
            InitializeComponent();
        }
    }
}
