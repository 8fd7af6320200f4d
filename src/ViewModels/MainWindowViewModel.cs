using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.Notifications;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.Data;
using RalmeRo.TransControls.CacheSet;
using RalmeRo.TransControls.Chat;
using RalmeRo.TransControls.Close;
using RalmeRo.TransControls.LoadScript;
using RalmeRo.TransControls.Login;
using RalmeRo.Utilities;

namespace RalmeRo.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly MainWindow _mainWindow;

    public ISukiToastManager ToastManager { get; } = new SukiToastManager();
    public ISukiDialogManager DialogManager { get; } = new SukiDialogManager();

    [ObservableProperty]
    private string _title = "RalmeRo 聊天翻译";

    [ObservableProperty]
    private bool _isSubAccount;

    public IBrush IconForeground { get; } = new SolidColorBrush(Color.Parse("#F29D3A"));
    public double IconWidth { get; } = 20;
    public double IconHeight { get; } = 20;

    /// <summary>
    /// 重新登录时为 true，关闭主窗口不再询问
    /// </summary>
    public bool IsReLogin { get; private set; }

    private readonly Dictionary<long, ChatGroupViewModel> _groupVms = new();

    private Curruser? _currUser;
    private Curruser getCurruser()
    {
        return _currUser ?? (_currUser = new Curruser());
    }

    public MainWindowViewModel(MainWindow mainWindow)
    {
        _mainWindow = mainWindow;
        var activeUser = getCurruser().getActiveCurrUser();
        if (activeUser != null)
        {
            IsSubAccount = activeUser.curruser_issub;
            Title = "RalmeRo 聊天翻译 - " + activeUser.curruser_name + "（有效期至 " + activeUser.curruser_expires.ToString("yyyy-MM-dd") + "）";
        }
        buildGroupMenus();
    }

    /// <summary>
    /// 左侧菜单 1-9：每个聊天分组一项，Tag 为分组ID，页面为分组页（打开窗口时才显示）
    /// </summary>
    private void buildGroupMenus()
    {
        var groupResponse = new ChatSetHelper().getChatsetGroupList();
        if (!groupResponse.success)
        {
            QiLog.warn("buildGroupMenus: " + groupResponse.message);
            return;
        }
        foreach (var group in groupResponse.items.Take(9))
        {
            long groupId = long.Parse(group.chatsetgroup_id);
            if (!Enum.TryParse("Numeric" + group.chatsetgroup_inx + "BoxOutline", out MaterialIconKind iconKind))
            {
                iconKind = MaterialIconKind.Forum;
            }
            var menuItem = new SukiSideMenuItem
            {
                Tag = groupId,
                IsVisible = false,
                Header = new RalmeRo.TransControls.Badge.Badge { Title = group.chatsetgroup_title },
                Icon = new MaterialIcon { Kind = iconKind, Foreground = IconForeground, Width = IconWidth, Height = IconHeight }
            };
            var groupView = new ChatGroupView(groupId, group.chatsetgroup_title, menuItem, ToastManager, DialogManager, this);
            menuItem.PageContent = groupView;
            _groupVms[groupId] = (ChatGroupViewModel)groupView.DataContext!;
            _mainWindow.QuaretiaLeftMenu.Items.Add(menuItem);
        }
    }

    public ChatGroupViewModel? getGroupViewModel(long groupId)
    {
        return _groupVms.TryGetValue(groupId, out var groupVm) ? groupVm : null;
    }

    /// <summary>
    /// 刷新指定分组的标签页并切换到该分组
    /// </summary>
    public async Task refreshGroup(long groupId)
    {
        var groupVm = getGroupViewModel(groupId);
        if (groupVm != null)
        {
            var menuItem = _mainWindow.QuaretiaLeftMenu.Items.OfType<SukiSideMenuItem>()
                .FirstOrDefault(t => t.Tag is long tag && tag == groupId);
            if (menuItem != null)
            {
                _mainWindow.QuaretiaLeftMenu.SelectedItem = menuItem;
            }
            await groupVm.BuildChatTabs();
        }
    }

    /// <summary>
    /// 刷新全部分组（聊天换组后）
    /// </summary>
    public async Task refreshAllGroups()
    {
        foreach (var groupVm in _groupVms.Values)
        {
            await groupVm.BuildChatTabs();
        }
    }

    public void showStartInfo(string message, int seconds)
    {
        ToastManager.CreateToast().OfType(NotificationType.Information).Dismiss().After(TimeSpan.FromSeconds(seconds)).Dismiss()
            .ByClicking().WithTitle("提示").WithContent(message).Queue();
    }

    /// <summary>
    /// 在主页打开标签页（MainTabView 按名称去重）
    /// </summary>
    private void showMainTab(string tabName)
    {
        _mainWindow.QuaretiaLeftMenu.SelectedItem = _mainWindow.WelcomeMenu;
        _mainWindow.MainTab.showTab(tabName, DialogManager, ToastManager);
    }

    public void showFastSendView()
    {
        showMainTab("FASTSENDLIST");
    }

    [RelayCommand]
    private void Mall()
    {
        showMainTab("ACCOUNTSHOPINFO");
    }

    [RelayCommand]
    private void Orders()
    {
        showMainTab("ACCOUNTORDERINFO");
    }

    [RelayCommand]
    private void Account()
    {
        showMainTab("ACCOUNTINFO");
    }

    [RelayCommand]
    private void Customer()
    {
        showMainTab("CUSTOMERLIST");
    }

    [RelayCommand]
    private void QuickReply()
    {
        showFastSendView();
    }

    [RelayCommand]
    private void CacheSetting()
    {
        new CacheSetWindow().ShowDialog(_mainWindow);
    }

    [RelayCommand]
    private void UpdateScript()
    {
        new LoadScriptWindow().ShowDialog(_mainWindow);
    }

    [RelayCommand]
    private void ChangePassword()
    {
        new ChangePasswordWindow().ShowDialog(_mainWindow);
    }

    [RelayCommand]
    private void OpenUrl(string url)
    {
        UrlUtilities.OpenUrl(url);
    }

    /// <summary>
    /// 重新登录：注销，打开登录窗口，关闭主窗口（不再询问）
    /// </summary>
    [RelayCommand]
    private void ReLogin()
    {
        getCurruser().logout();
        IsReLogin = true;
        // 关闭各聊天的浏览器及其代理进程，新的主窗口会重新打开它们
        foreach (var chatTab in _groupVms.Values.SelectMany(t => t.getChatTabs()))
            ChatGroupViewModel.closeChatBrowser(chatTab);
        new LoginWindow().Show();
        // 在窗口自身的关闭处理之后执行，放行这次关闭
        _mainWindow.Closing += (_, e) => e.Cancel = false;
        _mainWindow.Close();
    }

    [RelayCommand]
    private void Exit()
    {
        closeMainWindow();
    }

    public void closeMainWindow()
    {
        if (IsReLogin)
        {
            return;
        }
        new CloseDialogWindow().ShowDialog(_mainWindow);
    }
}
