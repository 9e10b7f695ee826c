/*
 * A one-way converter that maps an InfoPanelStateEnum to a panel background brush, with a fixed
 * brush each for Success and Failed. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.View.Controls;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Convert the success or error to background color
    /// </summary>
    public class InfoPanelTypeBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed InfoPanelStateEnum; null or a value of any other type
            // makes this cast throw.
            InfoPanelStateEnum type = (InfoPanelStateEnum)value;

            BrushConverter bc = new BrushConverter();
            // Fallback returned for any state other than Success or Failed.
            Brush color = new SolidColorBrush(Colors.LightGray);
            
            switch (type)
            {
                case InfoPanelStateEnum.Success:
                    // BrushConverter parses the ARGB hex string into a new SolidColorBrush each
                    // time Convert is called.
                    color = (SolidColorBrush)bc.ConvertFromString("#FFF5FFE6");
                      break;
                case InfoPanelStateEnum.Failed:
                    color = (SolidColorBrush)bc.ConvertFromString("#FFFFFFFF");
                    break;
        }
        
        return color;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
    }
}
