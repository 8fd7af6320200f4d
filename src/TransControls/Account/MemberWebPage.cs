using Avalonia.Controls;
using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.TransControls.Webview2Browser;

namespace RalmeRo.TransControls.Account;

/// <summary>
/// 会员网页（子账号、商城、订单）共用：在 WebPanel 中打开 memclient 下的页面，带上线路、uid 与 token
/// </summary>
internal static class MemberWebPage
{
    public static void addBrowser(UserControl view, string page)
    {
        var panel = view.FindControl<DockPanel>("WebPanel");
        if (panel != null)
        {
            var currUser = new Curruser().getActiveCurrUser();
            panel.Children.Add(new BaseWebviewBrowser(
                QiUtil.getClientWebUrl()
                + "memclient/" + page + ".php?line=" + new CurrLine().getLine() + "&uid=" + currUser.curruser_uid + "&token=" + currUser.curruser_token
            ));
        }
    }
}
