using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace RalmeRo.TransControls.Chat
{
    /// <summary>
    /// 代理明细行是否应用：勾选“使用代理”时可编辑
    /// </summary>
    internal class ProxyApplyRowConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is bool isProxy && isProxy;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing;
        }
    }
}
