/*
 * Hosts a Webview2Host inside browserWrapper and lets the address text box drive navigation.
 * Pressing Enter in the text box passes its text to the host.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace RalmeRo.TransControls.Webview2Browser;

public partial class BaseWebviewBrowser : UserControl
{
    private Webview2Host? _webview;

    /// <summary>
    /// This constructor creates no host, so pressing Enter in the address box does nothing.
    /// </summary>
    public BaseWebviewBrowser()
    {
        InitializeComponent();
    }

    public BaseWebviewBrowser(string url)
    {
        InitializeComponent();
        this._webview = new Webview2Host(url, this);
        this.browserWrapper.Child = _webview;
    }

    private void OnAddressTextBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            string? url = ((TextBox?)sender)?.Text;
            // Navigation happens only when a host exists and the text is non-empty.
            if (this._webview != null && !string.IsNullOrEmpty(url)) this._webview.Navigate(url);
        }
    }


    public void setAddressTextboxUrl(string url)
    {
        this.addressTextBox.Text = url;
    }

}
