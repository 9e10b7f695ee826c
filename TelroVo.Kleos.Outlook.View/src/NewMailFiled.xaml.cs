using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per NewMailFiled.xaml
    /// </summary>
    public partial class NewMailFiled : UserControl
    {
        public NewMailFiled()
        {
            // Loads NewMailFiled.xaml; the sender and subject fields are null until then.
            InitializeComponent();
        }
    }
}
