/*
 * Binds a radio button's checked state to a shared value: the button is checked when the bound
 * value equals the ChatValue of the ChatRadioItemInfo passed as the converter parameter.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using RalmeRo.TransControls.Chat;

namespace RalmeRo.TransControls.Util
{
    internal class TagToIsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is ChatRadioItemInfo info)
            {
                // object.Equals compares boxed values by value and treats two nulls as equal.
                return Equals(value, info.ChatValue);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isChecked && isChecked)
            {
                if (parameter is ChatRadioItemInfo info)
                {
                    return info.ChatValue;
                }
            }
            // Unchecking leaves the source alone, so the button that loses selection doesn't
            // overwrite the value just set by the newly checked one.
            return BindingOperations.DoNothing;
        }
    }
}
