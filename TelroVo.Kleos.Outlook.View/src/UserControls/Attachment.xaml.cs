using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// Attachments tab of NewMail.xaml: the case documents attached to the mail, from its DataContext, the new mail page.
    /// </summary>
    public partial class Attachment : UserControl
    {
        public Attachment()
        {
            InitializeComponent();
        }
    }
}
