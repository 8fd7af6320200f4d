using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.TransControls.Message;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Chat;

/// <summary>
/// 聊天分组页：每个聊天一个标签页
/// </summary>
public partial class ChatGroupViewModel : ViewModelBase
{
    private readonly ChatGroupView _currView;
    private readonly SukiSideMenuItem? _menuItem;
    private readonly MainWindowViewModel? _mainVm;

    public ISukiToastManager ToastManager { get; }
    public ISukiDialogManager DialogManager { get; }

    public long GroupId { get; }

    [ObservableProperty]
    private string _groupTitle = string.Empty;

    [ObservableProperty]
    private bool _isEmptyGroup = true;

    [ObservableProperty]
    private int _groupTipNum;

    ChatSetHelper? _chatHelper;
    private ChatSetHelper getChatsetHelper()
    {
        return _chatHelper ?? (_chatHelper = new ChatSetHelper());
    }

    public ChatGroupViewModel(ChatGroupView currView, long groupId, string groupTitle, SukiSideMenuItem? menuItem,
        ISukiToastManager toastManager, ISukiDialogManager dialogManager, MainWindowViewModel? mainVm)
    {
        _currView = currView;
        GroupId = groupId;
        _groupTitle = groupTitle;
        _menuItem = menuItem;
        ToastManager = toastManager;
        DialogManager = dialogManager;
        _mainVm = mainVm;
        // 浏览器是原生子窗口，会盖住窗口内的对话框：对话框显示期间隐藏
        DialogManager.ActiveDialogChanged += (_, _) => setBrowserVisible(DialogManager.ActiveDialog == null);
    }

    private void setBrowserVisible(bool isVisible)
    {
        foreach (var tab in getChatTabs())
        {
            if (tab.Content is ChatView chatView)
            {
                chatView.ChatViewPanel.IsVisible = isVisible;
            }
        }
    }

    public TabControl getTabControl()
    {
        return _currView.ChatTabs;
    }

    public IEnumerable<TabItem> getChatTabs()
    {
        return getTabControl().Items.OfType<TabItem>();
    }

    /// <summary>
    /// 关闭标签页中聊天的浏览器（及其代理进程）
    /// </summary>
    public static void closeChatBrowser(TabItem chatTab)
    {
        ((chatTab.Content as ChatView)?.ChatViewPanel.Child as Webview2Browser.ChatWebviewBrowser)?.closeBrowser();
    }

    /// <summary>
    /// 按库里的聊天建立标签页：已有的保留，新增的补上，已删除或移走的去掉
    /// </summary>
    public async Task BuildChatTabs()
    {
        var chatList = getChatsetHelper().getGroupChatsetList(GroupId);
        var chatIds = chatList.Select(t => t.chatset_id).ToList();
        var tabControl = getTabControl();

        foreach (var oldTab in getChatTabs().Where(t => !chatIds.Contains(t.Tag?.ToString() ?? string.Empty)).ToList())
        {
            closeChatBrowser(oldTab);
            tabControl.Items.Remove(oldTab);
        }

        foreach (var chatInfo in chatList)
        {
            if (findChatTab(chatInfo.chatset_id) != null)
            {
                continue;
            }
            try
            {
                var chatTab = new TabItem
                {
                    Tag = chatInfo.chatset_id,
                    Header = new RalmeRo.TransControls.Badge.Badge { Title = chatInfo.chatset_title },
                    Content = new ChatView(GroupId, chatInfo.chatset_id, ToastManager, this),
                    ContextMenu = buildTabMenu(chatInfo.chatset_id)
                };
                tabControl.Items.Add(chatTab);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "BuildChatTabs(" + chatInfo.chatset_id + ") error!");
            }
        }

        if (tabControl.SelectedItem == null && tabControl.Items.Count > 0)
        {
            tabControl.SelectedIndex = 0;
        }
        IsEmptyGroup = tabControl.Items.Count == 0;
        setGroupTipText();
    }

    public TabItem? findChatTab(string chatId)
    {
        return getChatTabs().FirstOrDefault(t => t.Tag?.ToString() == chatId);
    }

    private ContextMenu buildTabMenu(string chatId)
    {
        var renameMenu = new MenuItem { Header = "修改名称", Icon = new MaterialIcon { Kind = MaterialIconKind.RenameBox } };
        renameMenu.Click += async (_, _) => await renameChat(chatId);
        var reloadMenu = new MenuItem { Header = "重新加载", Icon = new MaterialIcon { Kind = MaterialIconKind.Refresh } };
        reloadMenu.Click += (_, _) => reloadChat(chatId);
        var deleteMenu = new MenuItem { Header = "删除", Icon = new MaterialIcon { Kind = MaterialIconKind.Delete } };
        deleteMenu.Click += (_, _) => confirmDeleteChat(chatId);

        var tabMenu = new ContextMenu();
        tabMenu.Items.Add(renameMenu);
        tabMenu.Items.Add(reloadMenu);
        tabMenu.Items.Add(deleteMenu);
        return tabMenu;
    }

    /// <summary>
    /// 分组红点：各标签页红点之和，显示在左侧分组菜单上
    /// </summary>
    public void setGroupTipText()
    {
        int total = 0;
        foreach (var tab in getChatTabs())
        {
            if (tab.Header is RalmeRo.TransControls.Badge.Badge badge && int.TryParse(badge.BadgeText, out int num))
            {
                total += num;
            }
        }
        GroupTipNum = total;
        if (_menuItem?.Header is RalmeRo.TransControls.Badge.Badge menuBadge)
        {
            menuBadge.BadgeText = total > 0 ? (total > 99 ? "99" : total.ToString()) : string.Empty;
        }
    }

    private async Task renameChat(string chatId)
    {
        var owner = TopLevel.GetTopLevel(_currView) as Window;
        if (owner == null)
        {
            return;
        }
        var inputBox = new TrInputBox(long.Parse(chatId));
        bool isOk = await inputBox.ShowDialog<bool>(owner);
        if (isOk)
        {
            resetChatTitle(chatId);
        }
    }

    /// <summary>
    /// 标题修改后刷新标签页名称
    /// </summary>
    public void resetChatTitle(string chatId)
    {
        var chatTab = findChatTab(chatId);
        if (chatTab != null)
        {
            string title = getChatsetHelper().getChatSetTitle(long.Parse(chatId));
            if (chatTab.Header is RalmeRo.TransControls.Badge.Badge badge)
            {
                badge.Title = title;
            }
            if (chatTab.Content is ChatView chatView && chatView.DataContext is ChatViewModel chatVm)
            {
                chatVm.ChatTitle = title;
            }
        }
    }

    public void reloadChat(string chatId)
    {
        if (findChatTab(chatId)?.Content is ChatView chatView)
        {
            chatView.reloadChat();
        }
    }

    private void confirmDeleteChat(string chatId)
    {
        string title = getChatsetHelper().getChatSetTitle(long.Parse(chatId));
        DialogManager.CreateDialog()
            .WithTitle("提示")
            .WithContent("确定要删除聊天【" + title + "】吗？删除后登录信息也一并清除。")
            .WithActionButton("取消 ", _ => { }, true, "Discrete")
            .WithActionButton("确定 ", _ => deleteChat(chatId), true, "Flat")
            .Dismiss().ByClickingBackground()
            .TryShow();
    }

    /// <summary>
    /// 删除聊天：库记录、本地浏览数据、标签页
    /// </summary>
    public bool deleteChat(string chatId)
    {
        var delResponse = getChatsetHelper().delChatSetInfo(chatId);
        if (delResponse.result)
        {
            QiUtil.removeViewUserPath(chatId);
            var chatTab = findChatTab(chatId);
            if (chatTab != null)
            {
                closeChatBrowser(chatTab);
                getTabControl().Items.Remove(chatTab);
            }
            IsEmptyGroup = getTabControl().Items.Count == 0;
            setGroupTipText();
            showToast(NotificationType.Success, "删除成功");
        }
        else
        {
            showToast(NotificationType.Warning, "删除失败。" + delResponse.message);
        }
        return delResponse.result;
    }

    [RelayCommand]
    private void AddChat()
    {
        DialogManager.CreateDialog()
            .WithTitle("添加聊天")
            .WithViewModel(dialog => new ChatAddView(new ChatAddViewModel(dialog, this)))
            .TryShow();
    }

    /// <summary>
    /// 新增聊天后刷新：本组或目标组
    /// </summary>
    public async Task refreshGroup(long groupId)
    {
        if (groupId == GroupId || _mainVm == null)
        {
            await BuildChatTabs();
        }
        else
        {
            await _mainVm.refreshGroup(groupId);
        }
    }

    public void showToast(NotificationType type, string message)
    {
        ToastManager.CreateToast().OfType(type).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
            .ByClicking().WithTitle("提示").WithContent(message).Queue();
    }
}
