using System;
using System.Windows.Data;
using System.Windows;


namespace WPFGUI
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// false maps to Collapsed, so the element also gives up its layout space. A parameter
        /// inverts the value: the "Custom settings" mark is shown while DefaultSettings is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value != (parameter != null))
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false.
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
    }
}
