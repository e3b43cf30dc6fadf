using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace WPFGUI
{
    /// <summary>
    /// Class that inverts bool value in terms of WPF XAML binding. Is used for button-element binding to IsNotRunning property.
    /// 
    /// Visit this page next time if you want to map Bool to Bool using XAML only: 
    /// http://stackoverflow.com/questions/13124934/c-wpf-one-liner-compare-tobool-of-2-objects-as-binding-condition. 
    /// Be careful while changes the code to compare bool values by a mapper since a new version of it is only accessible by xml binding of a paramenter
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolInverter : IValueConverter
    {
        /// <summary>
        /// Non-bool values, null included, throw when unboxed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

        /// <summary>
        /// Negating in both directions lets a two-way binding round-trip: true is shown as false,
        /// and false is written back as true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
