/*
 * Hosts one chat's view, building its view model from the group and chat ids and keeping the side
 * pane, tab choice and external send popup in step with GlobalState, which every chat view shares.
 * The constructor builds the layout and the view model. Each attach to the visual tree restores
 * the remembered UI state. Pane buttons, grid row events and key presses then hand their work to
 * ChatViewModel.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using SukiUI;
using System;
using System.Collections.Concurrent;
using RalmeRo.Models;
using RalmeRo.Models.FastMessage;

namespace RalmeRo.TransControls.Chat;

/// <summary>
/// 聊天视图，适配Avalonia
/// </summary>
public partial class ChatView : UserControl
{
    /// <summary>
    /// 行应用转换器资源
    /// </summary>
    private static readonly ProxyApplyRowConverter ApplyRowConverter = new ProxyApplyRowConverter();

    /// <summary>
    /// 行号模板：显示所在行的 Tag，居中
    /// </summary>
    private static readonly FuncDataTemplate<object> RowIndexTemplate = new FuncDataTemplate<object>((item, scope) => new TextBlock
    {
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Center,
        [!TextBlock.TextProperty] = new Binding("Tag")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(DataGridRow)
            }
        }
    });

    public ChatView(long groupId,string chatId, SukiUI.Toasts.ISukiToastManager toaManager, ChatGroupViewModel groupVm)
    {
        // InitializeComponent must run first so the named controls exist before buildLayout and
        // the filter setup touch them.
        InitializeComponent();
        buildLayout();
        // Set after buildLayout, so the IsProxy binding made there resolves against this view
        // model.
        DataContext = new ChatViewModel(this,groupId, chatId, toaManager, groupVm);
        // An item is shown only if it appears in the view model's CustomFilter result for the
        // typed text; null text counts as empty, and without a ChatViewModel nothing matches.
        OutSendTextBox.ItemFilter = (search, item) => (DataContext as ChatViewModel)?.CustomFilter(search ?? string.Empty).Contains(item) ?? false;
        // Subscribed here, so restoring SelectedIndex on attach also fires the handler, which
        // writes the same index back.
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
    /// <summary>
    /// GlobalState outlives each view, so every attach redraws the pane, popup and tab the way the
    /// user last left them in any chat.
    /// </summary>
    protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {

        base.OnAttachedToVisualTree(e);
        Console.WriteLine("UserControl is now part of the visual tree.");
        if (GlobalState.IsChatRightOpen)
        {
            ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
            OpenPaneButton.IsHitTestVisible= false;
            // Fades the open button out (opacity 1 to 0) while the panel fades in; hit testing is
            // switched too, so the invisible control cannot take clicks.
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
            vm.PopupSendKind = Material.Icons.MaterialIconKind.Send;
        }
        // Restores the right-pane tab last chosen in any chat view.
        ChatSetTab.SelectedIndex = GlobalState.ChatRightTabInx;
        // The quick-send items are rebuilt on every attach.
        vm.buildFastSendItem();
    }
    /// <summary>
    /// Parameterless constructor sets no DataContext, so the handlers that cast to ChatViewModel
    /// expect the other constructor.
    /// The row-number template and the row-apply converter are static, so all chat views share
    /// one instance of each, and the constructor only builds the layout.
    /// </summary>
    public ChatView()
    {
        InitializeComponent();
        buildLayout();
    }

    /// <summary>
    /// 快捷回复表格加行号列；代理明细行仅在使用代理时可编辑
    /// </summary>
    private void buildLayout()
    {
        // Inserted at index 0, so the 36-wide row-number column sits before the XAML-defined
        // columns. Its cells show the row Tag set in DataGrid_LoadingRow.
        FastSendListGrid.Columns.Insert(0, new DataGridTemplateColumn { Header = "", Width = new DataGridLength(36), CellTemplate = RowIndexTemplate });
        // The converter turns IsProxy into the proxy rows panel's enabled state.
        ProxyRowsPanel[!IsEnabledProperty] = new Binding(nameof(ChatViewModel.IsProxy)) { Converter = ApplyRowConverter };
    }

    public void reloadChat()
    {
        (this.DataContext as ChatViewModel).reLoadChatView();
    }
    private void OpenPane(object? sender, RoutedEventArgs e)
    {
        // Stored globally, so other chat views and later attaches open the pane too.
        GlobalState.IsChatRightOpen = true;
        	ChatSplitView.IsPaneOpen = GlobalState.IsChatRightOpen;
        (sender as Button).IsHitTestVisible = false;
        (sender as Button).Animate<double>(Button.OpacityProperty, 1, 0);
        ChatSetPanel.Animate<double>(DockPanel.OpacityProperty, 0, 1);
        ChatSetPanel.IsHitTestVisible = true;
    }

    private void ClosePane(object? sender, RoutedEventArgs e)
    {
        // Mirrors OpenPane: the panel fades out and stops taking hits, and the open button comes
        // back.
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
        // Row.Index is zero-based, so the first row shows 1. The handler runs again when a row is
        // loaded, so a reused row gets its new number.
        e.Row.Tag = e.Row.Index + 1;
    }

    private void DataGridRow_DoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Reads the grid's selected item, not the tapped row; any other item type does nothing.
        if ((sender as DataGrid)?.SelectedItem is not FastMessageItemInfo item)
            return;
        // Only the message_id goes to the view model, which finds the item itself.
        long itemId = item.message_id;
        ChatViewModel viewModel = this.DataContext as ChatViewModel;
        if (viewModel!=null) {
            viewModel.FastSendDoubleTapped(itemId);  
        }
    }

    private void OutSendTextBox_KeyDown(object sender, Avalonia.Input.KeyEventArgs e)
    {
        // Enter runs the external send command with no parameter; other keys do nothing.
        if (e.Key == Avalonia.Input.Key.Enter)
        {
            (DataContext as ChatViewModel)!.FastSendOutEventCommand.Execute(null);

        }
    }
}
