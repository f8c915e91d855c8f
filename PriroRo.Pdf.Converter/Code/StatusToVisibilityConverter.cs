/*
 * Maps a bound FILE_STATES value to a Visibility, so a WPF element shows only while the bound
 * state equals the state named by the converter parameter and is collapsed otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace PriroRo.Pdf.Converter.Code
{
    public class StatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FILE_STATES state = (FILE_STATES)value;
            // The parameter is parsed by member name, so a null parameter or a name that matches
            // no member throws here.
            FILE_STATES param = (FILE_STATES)(Enum.Parse(typeof(FILE_STATES), parameter.ToString()));

            if (param == state)
                return System.Windows.Visibility.Visible;
            else
                return System.Windows.Visibility.Collapsed;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
