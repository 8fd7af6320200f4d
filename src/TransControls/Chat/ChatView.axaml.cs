using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using SukiUI;
using System;
using System.Collections.Concurrent;
using RalmeRo.Models;
using RalmeRo.Models.FastMessage;

namespace RalmeRo.TransControls.Chat;

public partial class ChatView : UserControl
{
    public ChatView(long groupId,string chatId, SukiUI.Toasts.ISukiToastManager toaManager, ChatGroupViewModel groupVm)
    {
        InitializeComponent();
        DataContext = new ChatViewModel(this,groupId, chatId, toaManager, groupVm);
        ChatSetTab.SelectionChanged += TabControl_SelectionChanged;
    }

    private void TabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is TabControl tab)
        {
            // tab.SelectedIndex 当前选中面板的索引
            GlobalState.ChatRightTabInx = tab.SelectedIndex;
        }
    }
    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {

        base.OnAttachedToVisualTree(e);
        Console.WriteLine("UserControl is now part of the visual tree.");
        // The pane state lives in GlobalState, so a recreated or reattached view comes back open
        // or closed as the user left it.
        if (GlobalState.IsChatRightOpen)
        {
            ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
            OpenPaneButton.IsHitTestVisible= false;
            // Open state: the open button fades out and stops taking clicks, while the settings
            // panel fades in and takes input. The same pairing is used in OpenPane and ClosePane,
            // so change all three together.
            OpenPaneButton.Animate<double>(Avalonia.Controls.Button.OpacityProperty, 1, 0);
            ChatSetPanel.Animate<double>(Avalonia.Controls.DockPanel.OpacityProperty, 0, 1);
            ChatSetPanel.IsHitTestVisible=true;
        }
        else {
            ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
            OpenPaneButton.IsHitTestVisible = true;
            OpenPaneButton.Animate<double>(Avalonia.Controls.Button.OpacityProperty, 0, 1);
            ChatSetPanel.Animate<double>(Avalonia.Controls.DockPanel.OpacityProperty, 1, 0);
            ChatSetPanel.IsHitTestVisible = false;
        }
        ChatViewModel vm = DataContext as ChatViewModel;
        SendPopup.IsOpen= GlobalState.IsChatBottomOpen;
        if (GlobalState.IsChatBottomOpen)
        {
            vm.OutSendToolTip = "关闭外部发送";
            vm.PopupSendKind = Material.Icons.MaterialIconKind.CloseBoxOutline;
        }
        else { 
        vm.OutSendToolTip = "打开外部发送";
            vm.PopupSendKind = Material.Icons.MaterialIconKind.SendToMobile;
        }
        // Set after the SelectionChanged handler is attached in the constructor, so this
        // assignment also writes the same index back to GlobalState.
        ChatSetTab.SelectedIndex = GlobalState.ChatRightTabInx;
        // Runs on every attach, so the quick-message rows are rebuilt each time the view returns
        // to the tree.
        vm.buildFastSendItem();
    }
    /// <summary>
    /// Parameterless constructor sets no DataContext, so the handlers that cast to ChatViewModel
    /// expect the other constructor.
    /// </summary>
    public ChatView()
    {
        InitializeComponent();
    }

    public void reloadChat()
    {
        (this.DataContext as ChatViewModel).reLoadChatView();
    }
    private void OpenPane(object? sender, RoutedEventArgs e)
    {
        GlobalState.IsChatRightOpen = true;
        	ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
        (sender as Button).IsHitTestVisible = false;
        (sender as Button).Animate<double>(Button.OpacityProperty, 1, 0);
        ChatSetPanel.Animate<double>(DockPanel.OpacityProperty, 0, 1);
        ChatSetPanel.IsHitTestVisible = true;
    }

    private void ClosePane(object? sender, RoutedEventArgs e)
    {
        GlobalState.IsChatRightOpen = false;
        ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
        OpenPaneButton.IsHitTestVisible = true;
        OpenPaneButton.Animate<double>(Avalonia.Controls.Button.OpacityProperty, 0, 1);
        ChatSetPanel.Animate<double>(Avalonia.Controls.DockPanel.OpacityProperty, 1, 0);
        ChatSetPanel.IsHitTestVisible = false;
    }

    private void Binding(object? sender, Avalonia.Input.TappedEventArgs e)
    {
    }

    private void Binding_1(object? sender, Avalonia.Input.TappedEventArgs e)
    {
    }

    private void DataGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
    {
        // DataGrid row indexes start at 0, so the first row shows 1; rows are recycled, so the
        // number is set again each time a row is loaded.
        e.Row.Tag = e.Row.Index + 1;
    }

    private void DataGridRow_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Uses the grid's selected item, not the tapped row; a double-tap with nothing selected
        // does nothing.
        if ((sender as DataGrid)?.SelectedItem is not FastMessageItemInfo item)
            return;
        long itemId = item.message_id;
        ChatViewModel viewModel = this.DataContext as ChatViewModel;
        if (viewModel!=null) {
            viewModel.FastSendDoubleTapped(itemId);  
        }
    }

    private void OutSendTextBox_KeyDown(object sender, Avalonia.Input.KeyEventArgs e)
    {
        // Only Enter sends; the handler does not clear the box or mark the key handled.
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            (DataContext as ChatViewModel)!.FastSendOutEventCommand.Execute(null);

        }
    }
}
