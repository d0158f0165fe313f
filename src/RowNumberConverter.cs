/*
 * Turns a bound item and its DataGrid into that row's 1-based number, padded to two digits; only
 * the multi-value direction is supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

namespace _817_WPF
{
    [ValueConversion(typeof(string), typeof(string))]
    public class RowNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) 
        {
            object item = values[0];
            DataGrid dataGrid = values[1] as DataGrid;
            // Index 4 gives "05", index 99 gives "100", and an item not in Items gives "00".
            int index = dataGrid.Items.IndexOf(item) + 1;
            return index.ToString().PadLeft(2, '0');
        } 
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
