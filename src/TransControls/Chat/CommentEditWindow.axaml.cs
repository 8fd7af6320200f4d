using RalmeRo.TransControls.Customer;

namespace RalmeRo.TransControls.Chat;

/// <summary>
/// 聊天页打开的客户备注窗口：保存后让聊天页重新显示该客户的备注
/// </summary>
public partial class CommentEditWindow : SukiUI.Controls.SukiWindow
{
    public CommentEditWindow()
    {
        InitializeComponent();
    }

    public CommentEditWindow(ChatViewModel chatViewModel, string chatId, string userCode)
    {
        InitializeComponent();
        EditContent.Content = new CustomerEditView(long.Parse(chatId), userCode, () =>
        {
            chatViewModel.resetCommentInfo(userCode);
            Close();
        }, Close);
    }
}
