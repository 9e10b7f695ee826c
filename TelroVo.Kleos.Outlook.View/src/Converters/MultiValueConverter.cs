/*
 * A one-way multi-binding converter that picks a background brush from the first two of three
 * boolean inputs. It returns null unless all three inputs are booleans. ConvertBack is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;


namespace TelroVo.Kleos.Outlook.View.Converters
{
    /// <summary>
    /// Converts three boolean states into a background brush
    /// </summary>
    public class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            BrushConverter bc = new BrushConverter();
            
            // Requires at least three values, and returns null as soon as any of the first three
            // is not a bool, such as DependencyProperty.UnsetValue while a binding is still
            // resolving.
            if (!(values[0] is bool && values[1] is bool) || !(values[2] is bool))
                return null;

            bool firstFlag = (values[0] is bool) && (bool)values[0];
            bool secondFlag = (values[1] is bool) && (bool)values[1];
            bool thirdFlag = (values[2] is bool) && (bool)values[2];

            // Only the first two flags choose the brush. When the first flag is true, both
            // true/false and true/true give the same brush; false/false gives the second brush.
            if (firstFlag && !secondFlag)
            {
                return (SolidColorBrush)bc.ConvertFromString("#FF0079C2");
            }
            else if (!firstFlag && !secondFlag)
            {
                return (SolidColorBrush)bc.ConvertFromString("#FFEDC87E");
            }
            else if (firstFlag & secondFlag)
            {
                return (SolidColorBrush)bc.ConvertFromString("#FF0079C2");
            }

            // Reached when the first flag is false and the second is true, so no brush is
            // returned.
            return null;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
