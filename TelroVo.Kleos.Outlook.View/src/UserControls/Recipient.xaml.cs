using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// Recipients tab of NewMail.xaml: the recipients of the mail, from its DataContext, the new mail page.
    /// </summary>
    public partial class Recipient : UserControl
    {
        public Recipient()
        {
            InitializeComponent();
        }
    }
}
