using System.Windows;
using System.Windows.Controls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Logica di interazione per Appointment.xaml
    /// </summary>
    public partial class Appointment : System.Windows.Controls.UserControl
    {
        public Appointment()
        {
            // Loads Appointment.xaml and assigns GridAddAppointment before any field use.
            InitializeComponent();
        }
    }
}
