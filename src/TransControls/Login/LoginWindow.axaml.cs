using Avalonia.Markup.Xaml;
using SukiUI.Controls;

namespace RalmeRo.TransControls.Login;

/// <summary>
/// 登录窗口
/// </summary>
public partial class LoginWindow : SukiWindow
{
    public LoginWindow()
    {
        AvaloniaXamlLoader.Load(this);
        DataContext = new LoginViewModel(this);
    }
}
