using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Material.Icons;
using SukiUI.Controls;

namespace RalmeRo.TransControls.Message;

/// <summary>
/// 消息提示窗口
/// </summary>
public partial class TrMessageBoxWindow : SukiWindow
{
    public TrMessageBoxWindow()
    {
        InitializeComponent();
    }

    public TrMessageBoxWindow(string message, bool isWarning) : this()
    {
        MessageText.Text = message;
        if (isWarning)
        {
            Title = "警告";
            MessageIcon.Kind = MaterialIconKind.AlertOutline;
            MessageIcon.Foreground = Avalonia.Media.Brushes.OrangeRed;
        }
    }

    /// <summary>
    /// 显示提示（有所有者时模态显示）
    /// </summary>
    public static Task ShowDialog(Window? owner, string message, bool isWarning)
    {
        var msgWindow = new TrMessageBoxWindow(message, isWarning);
        if (owner != null)
        {
            return msgWindow.ShowDialog(owner);
        }
        msgWindow.Show();
        return Task.CompletedTask;
    }

    private void ButtonOk_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
