using Avalonia.Controls;

namespace RalmeRo.TransControls.Account;

/// <summary>
/// 我的订单（会员网页）
/// </summary>
public partial class MemberOrderView : UserControl
{
    public MemberOrderView()
    {
        InitializeComponent();
        MemberWebPage.addBrowser(this, "order");
    }
}
