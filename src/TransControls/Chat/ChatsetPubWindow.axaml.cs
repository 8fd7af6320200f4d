using SukiUI.Controls;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Chat;

public partial class ChatsetPubWindow : SukiWindow
{
    public ChatsetPubWindow()
    {
        InitializeComponent();
    }

    public ChatsetPubWindow(string chatId, ChatViewModel chatVm) : this()
    {
        var mainVm = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?
            .Windows.OfType<MainWindow>().FirstOrDefault()?.DataContext as MainWindowViewModel;
        DataContext = new ChatsetPubViewModel(this, chatId, chatVm, mainVm);
    }
}
