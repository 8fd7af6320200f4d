using Avalonia.Controls;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Chat;

public partial class ChatGroupView : UserControl
{
    public ChatGroupView(long groupId, string groupTitle, SukiSideMenuItem? menuItem,
        ISukiToastManager toastManager, ISukiDialogManager dialogManager, MainWindowViewModel? mainVm)
    {
        InitializeComponent();
        DataContext = new ChatGroupViewModel(this, groupId, groupTitle, menuItem, toastManager, dialogManager, mainVm);
    }

    public ChatGroupView()
    {
        InitializeComponent();
    }
}
