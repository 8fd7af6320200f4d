using Avalonia.Controls;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace RalmeRo.TransControls.Account;

/// <summary>
/// 子账号管理（会员网页）
/// </summary>
public partial class AccountInfoView : UserControl
{
    public AccountInfoView(ISukiDialogManager dialogManager, ISukiToastManager toastManager)
    {
        InitializeComponent();
        MemberWebPage.addBrowser(this, "account");
    }
}
