/*
 * Hosts a chat's embedded browser inside browserWrapper and connects an address box and a
 * send-text call to it. The three-argument constructor keeps the group id, chat id and view so
 * that reInitBrowser can later build a new host with the same arguments. The parameterless
 * constructor creates no host, so navigating and sending do nothing until a host exists.
 * closeBrowser and reInitBrowser both dispose the current host.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System;
using RalmeRo.Models;
using RalmeRo.ViewModels;
using RalmeRo.TransControls.Chat;
using RalmeRo.TransControls.Webview2Browser;

namespace RalmeRo.TransControls.Webview2Browser;

public partial class ChatWebviewBrowser : UserControl
{
    private long _groupId;
    private string _chatId = string.Empty;
    private ChatView _chatView;

    private ChatWebview2Host _webview;

    public ChatWebviewBrowser()
    {
        InitializeComponent();
        this.DataContext = new ChatWebviewViewModel(this);
    }

    public ChatWebviewBrowser(long groupId, string chatId, ChatView chatView)
    {
        InitializeComponent();

        this.DataContext = new ChatWebviewViewModel(this);

        _groupId = groupId;
        _chatId = chatId;
        _chatView = chatView;

        // 创建 WebView 宿主
        _webview = new ChatWebview2Host(groupId, chatId, chatView, this);

        // 注入到 content 容器
        browserWrapper.Child = _webview;
    }

    /// <summary>
    /// Navigates only on Enter, and only when a host exists and the box holds text; an empty or
    /// null entry is ignored.
    /// </summary>
    private void OnAddressTextBoxKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var url = addressTextBox.Text;
            if (_webview != null && !string.IsNullOrEmpty(url))
            {
                _webview.Navigate(url);
            }
        }
    }

    public void setAddressTextboxUrl(string url)
    {
        addressTextBox.Text = url;
    }

    public void SendMessageTxt(string messageTxt)
    {
        // JsonConvert.SerializeObject turns the text into a quoted JSON string literal with quotes
        // and backslashes escaped, which is also a valid JavaScript string argument; null is sent
        // as an empty string.
        string jsCode = "fastSendMessage(" + JsonConvert.SerializeObject(messageTxt ?? string.Empty) + ",false)";
        if (_webview != null)
            _webview.ExecuteJavaScript(jsCode);
    }




    /// <summary>
    /// Closes the chat's browser (and its proxy process) when the chat itself is closed.
    /// </summary>
    public void closeBrowser()
    {
        _webview?.Dispose();
    }

    public void reInitBrowser()
    {
        try
        {
            if(browserWrapper != null)
            {
                if (_webview != null)
                {
                    _webview?.Dispose();
                    browserWrapper.Child = null;
                    _webview = null;
                }

                _webview = new ChatWebview2Host(_groupId, _chatId, _chatView, this);

                // 注入到 content 容器
                browserWrapper.Child = _webview;
            }
        }
        catch (Exception e)
        {
            QiLog.error(e, "reInitBrowser() error!");
        }
    }

}


public partial class ChatWebviewViewModel : ViewModelBase
{
    private ChatWebviewBrowser _currView;

    [ObservableProperty] private bool _isShowTextBox = QiUtil.getAppIsTest();

    public ChatWebviewViewModel(ChatWebviewBrowser currView)
    {
        _currView = currView;
    }




}
