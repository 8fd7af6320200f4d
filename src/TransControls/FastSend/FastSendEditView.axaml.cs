using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.Models.FastMessage;

namespace RalmeRo.TransControls.FastSend;

/// <summary>
/// 快速回复的添加/修改对话框内容；id 为 0 时添加
/// </summary>
public partial class FastSendEditView : UserControl
{
    private ISukiDialog? _dialog;
    private ISukiToastManager? _toaManager;
    private FastSendListView? _listView;
    private FastMessageInfo _info = new FastMessageInfo();
    private FastMessageHelper? _fastMessageHelper;

    public FastSendEditView()
    {
        InitializeComponent();
    }

    public FastSendEditView(ISukiDialog dialog, ISukiToastManager? toaManager, FastSendListView? listView, long id)
    {
        InitializeComponent();
        _dialog = dialog;
        _toaManager = toaManager;
        _listView = listView;
        if (id > 0)
        {
            _info = getFastMessageHelper().getInfo(id);
            EditTitle.Text = "修改快速回复";
            TitleTextBox.Text = _info.message_title;
            ContentTextBox.Text = _info.message_text;
        }
    }

    private FastMessageHelper getFastMessageHelper() => _fastMessageHelper ??= new FastMessageHelper();

    /// <summary>
    /// 保存；返回空字符串表示成功，否则为提示信息
    /// </summary>
    public string saveInfo()
    {
        string title = (TitleTextBox.Text ?? string.Empty).Trim();
        string text = (ContentTextBox.Text ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(title)) return "标题不能为空";
        if (string.IsNullOrEmpty(text)) return "内容不能为空";

        _info.message_uid = new Curruser().getActiveCurrUser().curruser_uid;
        _info.message_title = title;
        _info.message_text = text;
        _info.message_code = QiUtil.getPinyinFirst(title, 10);
        if (!getFastMessageHelper().validFastInfo(_info)) return "标题已存在";
        if (!getFastMessageHelper().saveFastInfo(_info)) return "保存失败，请重试";
        return string.Empty;
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        string msg = saveInfo();
        MsgText.Text = msg;
        if (string.IsNullOrEmpty(msg))
        {
            (_listView?.DataContext as FastSendListViewModel)?.reload();
            _toaManager?.CreateToast()
                .OfType(NotificationType.Success)
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .Dismiss().ByClicking()
                .WithTitle("提示")
                .WithContent("保存成功")
                .Queue();
            _dialog?.Dismiss();
        }
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        _dialog?.Dismiss();
    }
}
