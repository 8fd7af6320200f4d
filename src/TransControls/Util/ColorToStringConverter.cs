/*
 * Converts between Avalonia Color values and #aarrggbb text for two-way bindings. Non-colours fall
 * back to white text, and text that doesn't parse gives UnsetValue.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace RalmeRo.TransControls.Util
{
    internal class ColorToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Color color)
                return "#" + color.ToUInt32().ToString("x8");  // ✅ 转换为字符串（#aarrggbb，不用颜色名）

            return "#FFFFFFFF";  // 默认值
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string colorString)
            {
                try
                {
                    return Color.Parse(colorString);  // ✅ 从字符串还原
                }
                catch
                {
                    return Avalonia.AvaloniaProperty.UnsetValue;
                }
            }
            return Avalonia.AvaloniaProperty.UnsetValue;
        }
    }
}
