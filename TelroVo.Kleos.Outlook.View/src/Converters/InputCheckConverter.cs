using System;
using System.Windows.Data;

namespace TelroVo.Kleos.Outlook.View.Converters
{
    public class InputCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;

            // Only "Y", in any case and with surrounding spaces ignored, gives true; any other
            // text, or no value, gives false.
            if (value?.ToString().Trim().ToUpper() == "Y")
                result = true;

            return result;
                
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "N";

            // true is written back as "Y" and false as "N".
            if ((bool)value == true)
                result = "Y";

            return result;
        }
    }
}
