/*
 * Builds the welcome page. The constructor looks up the WelComePanel dock panel and, if it exists,
 * adds a browser control. That browser opens the client web URL with line, uid and token query
 * values taken from lazily created Curruser and CurrLine helpers.
 */
using Avalonia.Controls;
using RalmeRo.Models;
using RalmeRo.Models.Data;
using RalmeRo.TransControls.Webview2Browser;


namespace RalmeRo.TransControls.Welcome;

public partial class WelcomeView : UserControl
{

    private Curruser? _currUser;
     
    private CurrLine? _currLine = null;




    public WelcomeView()
    {
        InitializeComponent();
        var panel = this.FindControl<DockPanel>("WelComePanel");
        if (panel != null)
        {
            string? token = this.getCurrUser().getActiveCurrUser().curruser_token;
            string? uid = this.getCurrUser().getActiveCurrUser().curruser_uid;
            var webbrowser = new BaseWebviewBrowser(
                QiUtil.getClientWebUrl()
                + "memclient/welcome.php?line=" + this.getCurrLine().getLine() + "&uid=" + uid + "&token=" + token
            );
            panel.Children.Add(webbrowser);
        }
    }


    /// <summary>
    /// Each helper is created on first use and reused afterwards, so the constructor can call these
    /// before either field is set.
    /// </summary>
    private Curruser getCurrUser() => this._currUser ??= new();
    private CurrLine getCurrLine() => this._currLine ??= new();
}
