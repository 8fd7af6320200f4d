using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RalmeRo.ViewModels;

public class ViewModelBase : ObservableObject
{
    /// <summary>
    /// 设置字段并通知属性变化
    /// </summary>
    protected bool SetAndRaise<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        return SetProperty(ref field, value, propertyName);
    }
}
