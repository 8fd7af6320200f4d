using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls.Notifications;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Toasts;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.TransControls.Util;
using RalmeRo.ViewModels;

namespace RalmeRo.TransControls.Chat;

/// <summary>
/// 聊天公共设置：名称、语言与颜色、变更分组
/// </summary>
public partial class ChatsetPubViewModel : ViewModelBase
{
    private readonly ChatsetPubWindow? _currWindow;
    private readonly string _chatId;
    private readonly ChatViewModel _chatVm;
    private readonly MainWindowViewModel? _mainVm;
    private readonly string _oldGroupId = string.Empty;
    private static readonly ColorToStringConverter ColorConverter = new ColorToStringConverter();

    public ObservableCollection<ComboOption> LangItems { get; }
    public List<ComboOption> GroupItems { get; } = new();

    [ObservableProperty] private string _chatTitle = string.Empty;
    [ObservableProperty] private string _selfLang = string.Empty;
    [ObservableProperty] private string _targetLang = string.Empty;
    [ObservableProperty] private Color _selfColor = Color.Parse("#FFFF0000");
    [ObservableProperty] private Color _targetColor = Color.Parse("#FF0000FF");
    [ObservableProperty] private string _newGroupId = string.Empty;
    [ObservableProperty] private string _errorMessage = string.Empty;

    ChatSetHelper? _chatHelper;
    private ChatSetHelper getChatsetHelper()
    {
        return _chatHelper ?? (_chatHelper = new ChatSetHelper());
    }

    public ChatsetPubViewModel(ChatsetPubWindow? currWindow, string chatId, ChatViewModel chatVm, MainWindowViewModel? mainVm)
    {
        _currWindow = currWindow;
        _chatId = chatId;
        _chatVm = chatVm;
        _mainVm = mainVm;
        LangItems = chatVm.ComboLangItems;

        var chatResponse = getChatsetHelper().getChatSetInfo(chatId);
        if (chatResponse.success)
        {
            _oldGroupId = chatResponse.info.chatset_groupid;
            ChatTitle = chatResponse.info.chatset_title;
            SelfLang = chatResponse.info.chatset_selflang;
            TargetLang = chatResponse.info.chatset_targetlang;
            SelfColor = parseColor(chatResponse.info.chatset_selfcolor, SelfColor);
            TargetColor = parseColor(chatResponse.info.chatset_targetcolor, TargetColor);
        }

        GroupItems.Add(new ComboOption { Value = string.Empty, Text = "不变更分组" });
        var storeResponse = getChatsetHelper().getChatSetChgGroupStore(chatId);
        foreach (var item in storeResponse.groupstore)
        {
            GroupItems.Add(new ComboOption { Value = item.value, Text = item.text });
        }
    }

    private static Color parseColor(string colorText, Color defaultColor)
    {
        return ColorConverter.ConvertBack(colorText, typeof(Color), null, CultureInfo.InvariantCulture) is Color color ? color : defaultColor;
    }

    private static string colorText(Color color)
    {
        return (string)ColorConverter.Convert(color, typeof(string), null, CultureInfo.InvariantCulture);
    }

    [RelayCommand]
    public async Task<bool> Save()
    {
        ErrorMessage = string.Empty;
        string title = ChatTitle.Trim();
        if (string.IsNullOrEmpty(title))
        {
            ErrorMessage = "请输入名称";
            return false;
        }
        if (!getChatsetHelper().validChatsetTitle(title, _chatId))
        {
            ErrorMessage = "名称已存在，请换一个名称";
            return false;
        }
        if (string.IsNullOrEmpty(SelfLang) || string.IsNullOrEmpty(TargetLang))
        {
            ErrorMessage = "请选择语言";
            return false;
        }

        ChatSetLangObj langInfo = new();
        langInfo.chatset_id = _chatId;
        langInfo.chatset_title = title;
        langInfo.chatset_selflang = SelfLang;
        langInfo.chatset_selfcolor = colorText(SelfColor);
        langInfo.chatset_targetlang = TargetLang;
        langInfo.chatset_targetcolor = colorText(TargetColor);
        var saveResponse = getChatsetHelper().saveChatSetLangInfo(langInfo);
        if (!saveResponse.success)
        {
            ErrorMessage = saveResponse.message;
            return false;
        }

        bool isGroupChanged = !string.IsNullOrEmpty(NewGroupId) && NewGroupId != _oldGroupId;
        if (isGroupChanged)
        {
            var chgResponse = getChatsetHelper().saveChatSetChgGroupInfo(_chatId, NewGroupId);
            if (!chgResponse.result)
            {
                ErrorMessage = chgResponse.message;
                return false;
            }
        }

        await _chatVm.resetPubInfo();
        _currWindow?.Close();
        _chatVm.ToastManager.CreateToast().OfType(NotificationType.Success).Dismiss().After(TimeSpan.FromSeconds(3)).Dismiss()
            .ByClicking().WithTitle("提示").WithContent("设置成功").Queue();

        if (_mainVm != null && long.TryParse(_oldGroupId, out long oldGroupId))
        {
            var oldGroupVm = _mainVm.getGroupViewModel(oldGroupId);
            oldGroupVm?.resetChatTitle(_chatId);
            if (isGroupChanged)
            {
                if (oldGroupVm != null)
                {
                    await oldGroupVm.BuildChatTabs();
                }
                await _mainVm.refreshGroup(long.Parse(NewGroupId));
            }
        }
        return true;
    }

    [RelayCommand]
    private void Cancel()
    {
        _currWindow?.Close();
    }
}
