/*
 * Code-behind for a WPF user control that loads its XAML and logs each construction.
 */
using Serilog;
using System.Windows;
using System.Windows.Controls;


namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Interaction logic for SearchCases.xaml
    /// </summary>
    public partial class SearchCases : UserControl
    {
        public SearchCases()
        {
            InitializeComponent();
            // Emitted only when Serilog's minimum level allows Verbose.
            Log.Verbose("Sono passato in SearchCases");
        }
    }
}
