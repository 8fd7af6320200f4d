using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using System;
using System.Collections.Generic;
using System.Linq;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Data;

namespace RalmeRo.TransControls.Customer;

/// <summary>
/// 客户备注编辑：姓名、电话、状态、标签。客户列表的对话框与聊天页的备注窗口共用
/// </summary>
public partial class CustomerEditView : UserControl
{
    /// <summary>
    /// 备注状态，下标即保存的值
    /// </summary>
    public static readonly string[] StatusTexts = { "新客户", "跟进中", "已成交", "无意向" };

    /// <summary>
    /// 列表中把状态值显示为文字
    /// </summary>
    public static readonly IValueConverter StatusConverter = new FuncValueConverter<string?, string>(
        v => int.TryParse(v, out int i) && i >= 0 && i < StatusTexts.Length ? StatusTexts[i] : v ?? string.Empty);

    private CommentSearchItem _info = new CommentSearchItem();
    private CommentHelper? _commentHelper;
    private CommentTagHelper? _tagHelper;
    private string _uid = string.Empty;
    private Action? _onSaved;
    private Action? _onCancel;

    public CustomerEditView()
    {
        InitializeComponent();
    }

    public CustomerEditView(ISukiDialog dialog, ISukiToastManager? toaManager, CustomerListView? listView, long id)
    {
        InitializeComponent();
        load(getCommentHelper().getCommentInfo(id));
        _onSaved = () =>
        {
            (listView?.DataContext as CustomerListViewModel)?.reload();
            toaManager?.CreateToast()
                .OfType(NotificationType.Success)
                .Dismiss().After(TimeSpan.FromSeconds(3))
                .Dismiss().ByClicking()
                .WithTitle("提示")
                .WithContent("保存成功")
                .Queue();
            dialog.Dismiss();
        };
        _onCancel = dialog.Dismiss;
    }

    /// <summary>
    /// 聊天页用：编辑该聊天中某客户的备注
    /// </summary>
    internal CustomerEditView(long chatsetId, string userCode, Action onSaved, Action onCancel)
    {
        InitializeComponent();
        _uid = new Curruser().getActiveCurrUser().curruser_uid;
        load(getCommentHelper().getCommentInfo(_uid, userCode, chatsetId));
        _onSaved = onSaved;
        _onCancel = onCancel;
    }

    private CommentHelper getCommentHelper() => _commentHelper ??= new CommentHelper();
    private CommentTagHelper getTagHelper() => _tagHelper ??= new CommentTagHelper();

    private void load(CommentSearchItem info)
    {
        _info = info;
        if (string.IsNullOrEmpty(_uid)) _uid = new Curruser().getActiveCurrUser().curruser_uid;
        UserCodeText.Text = "客户账号：" + info.comment_usercode + "    会话：" + info.comment_chatsetname;
        NameTextBox.Text = info.comment_name;
        PhoneTextBox.Text = info.comment_phone;
        StatusComboBox.ItemsSource = StatusTexts;
        StatusComboBox.SelectedIndex = int.TryParse(info.comment_status, out int status) && status < StatusTexts.Length ? status : 0;
        var selected = splitTags(info.comment_tags);
        foreach (string tag in getTagHelper().getTagList(_uid).Union(selected))
        {
            TagPanel.Children.Add(new CheckBox { Content = tag, IsChecked = selected.Contains(tag), Margin = new Avalonia.Thickness(0, 0, 10, 0) });
        }
    }

    private static List<string> splitTags(string tags) =>
        tags.Split(new char[] { ',', '，' }).Select(t => t.Trim()).Where(t => t.Length > 0).ToList();

    /// <summary>
    /// 保存；返回空字符串表示成功，否则为提示信息
    /// </summary>
    public string saveInfo()
    {
        string name = (NameTextBox.Text ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(name)) return "姓名不能为空";
        _info.comment_name = name;
        _info.comment_phone = (PhoneTextBox.Text ?? string.Empty).Trim();
        _info.comment_status = Math.Max(StatusComboBox.SelectedIndex, 0).ToString();
        _info.comment_tags = string.Join(",", TagPanel.Children.OfType<CheckBox>()
            .Where(c => c.IsChecked == true).Select(c => c.Content?.ToString()));
        if (!getCommentHelper().saveCommentInfo(_uid, _info)) return "保存失败，请重试";
        return string.Empty;
    }

    /// <summary>
    /// 新标签加入该用户的标签列表，并在本条备注中选中
    /// </summary>
    private void AddTagButton_Click(object? sender, RoutedEventArgs e)
    {
        string tag = (NewTagTextBox.Text ?? string.Empty).Trim().Replace(",", "").Replace("，", "");
        if (string.IsNullOrEmpty(tag))
        {
            MsgText.Text = "标签不能为空";
            return;
        }
        var tags = getTagHelper().getTagList(_uid);
        if (!tags.Contains(tag))
        {
            tags.Add(tag);
            getTagHelper().saveCommentTagInfo(_uid, string.Join(",", tags));
        }
        var box = TagPanel.Children.OfType<CheckBox>().FirstOrDefault(c => c.Content?.ToString() == tag);
        if (box == null)
        {
            box = new CheckBox { Content = tag, Margin = new Avalonia.Thickness(0, 0, 10, 0) };
            TagPanel.Children.Add(box);
        }
        box.IsChecked = true;
        NewTagTextBox.Text = string.Empty;
        MsgText.Text = string.Empty;
    }

    private void SaveButton_Click(object? sender, RoutedEventArgs e)
    {
        string msg = saveInfo();
        MsgText.Text = msg;
        if (string.IsNullOrEmpty(msg)) _onSaved?.Invoke();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        _onCancel?.Invoke();
    }
}
