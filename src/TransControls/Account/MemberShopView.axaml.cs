using Avalonia.Controls;

namespace RalmeRo.TransControls.Account;

/// <summary>
/// 会员商城（会员网页）
/// </summary>
public partial class MemberShopView : UserControl
{
    public MemberShopView()
    {
        InitializeComponent();
        MemberWebPage.addBrowser(this, "shop");
    }
}
