using Avalonia.Markup.Xaml;
using SukiUI.Controls;

namespace RalmeRo.TransControls.Login;

/// <summary>
/// 修改密码窗口
/// </summary>
public partial class ChangePasswordWindow : SukiWindow
{
    public ChangePasswordWindow()
    {
        AvaloniaXamlLoader.Load(this);
        DataContext = new ChangePasswordViewModel(this);
    }
}
