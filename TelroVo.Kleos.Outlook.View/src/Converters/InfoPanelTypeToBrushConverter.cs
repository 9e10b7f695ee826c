/*
 * A one-way converter that maps an InfoPanelStateEnum to an accent brush, with separate fixed
 * colours for Success and Failed. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.View.Controls;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Converter used to change the brush
    /// </summary>
    public class InfoPanelTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs an InfoPanelStateEnum; null or another type throws.
            InfoPanelStateEnum type = (InfoPanelStateEnum)value;

            BrushConverter bc = new BrushConverter();
            // Returned unchanged for any state that the switch does not name.
            Brush color = new SolidColorBrush(Colors.LightGray);
            
            switch (type)
            {
                case InfoPanelStateEnum.Success:
                    color = (SolidColorBrush)bc.ConvertFromString("#FF7DBF4B");
                      break;
                case InfoPanelStateEnum.Failed:
                    color = (SolidColorBrush)bc.ConvertFromString("#FFD9534F");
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
