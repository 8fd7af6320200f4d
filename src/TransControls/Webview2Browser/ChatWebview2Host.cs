using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.ChatViewUtil;
using RalmeRo.Models.SingBox;
using RalmeRo.TransControls.Chat;

namespace RalmeRo.TransControls.Webview2Browser
{
    /// <summary>
    /// One chat's browser: its own data folder, the chat's proxy through a sing-box process, the
    /// ChatCallbackFunc host object, the chat script and the chat's address, in a child window
    /// like Webview2Host.
    /// </summary>
    public class ChatWebview2Host : NativeControlHost, IDisposable
    {
        public const string HOSTOBJECTNAME = "ChatCallbackFunc";

        private IntPtr _hwnd;
        private CoreWebView2Controller? _controller;
        private CoreWebView2Environment? _env;
        private CoreWebView2? _coreWebView2;
        private Process? _singBoxProcess;
        private bool _initialized;
        private string _url = string.Empty;

        private long _groupId;
        private string _chatId;
        private ChatView _chatView;
        private ChatWebviewBrowser _viewBrowser;

        private ChatSetHelper? _chatHelper;
        private ChatSetHelper getChatsetHelper()
        {
            return _chatHelper ?? (_chatHelper = new ChatSetHelper());
        }

        internal CoreWebView2? CoreWebView2 => _coreWebView2;

        public ChatWebview2Host(long groupId, string chatId, ChatView chatView, ChatWebviewBrowser viewBrowser)
        {
            _groupId = groupId;
            _chatId = chatId;
            _chatView = chatView;
            _viewBrowser = viewBrowser;
            this.GetObservable(Avalonia.Visual.BoundsProperty).Subscribe(_ => { UpdateBounds(); });
        }

        /// <summary>
        /// Runs once: reads the chat, starts its proxy, creates the browser in the chat's data folder,
        /// registers the callback object and the chat script, then opens the chat's address.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (_initialized)
                return;
            _initialized = true;
            try
            {
                var chatRes = getChatsetHelper().getChatSetInfo(_chatId);
                ChatSetObj info = chatRes.success ? chatRes.info : new ChatSetObj();

                var options = new CoreWebView2EnvironmentOptions();
                options.AdditionalBrowserArguments = await startSingBox(info);
                string? runtimePath = QiUtil.IsWebView2Installed() ? null : QiUtil.getWebview2RuntimePath();
                _env = await CoreWebView2Environment.CreateAsync(runtimePath, QiUtil.getViewUserPath(_chatId), options);
                _controller = await _env.CreateCoreWebView2ControllerAsync(_hwnd);
                _coreWebView2 = _controller.CoreWebView2;
                _coreWebView2.SourceChanged += webChatView_SourceChanged;
                if (QiUtil.getAppIsProd())
                {
                    _coreWebView2.Settings.AreDevToolsEnabled = false;
                }

                _coreWebView2.AddHostObjectToScript(HOSTOBJECTNAME, new ChatCallbackFunc(_chatId, _chatView.DataContext as ChatViewModel));
                var (chatType, chatVer) = getScriptType(info.chatset_type);
                if (chatType > 0)
                {
                    string scriptTxt = await QiUtil.getScriptTxt(chatType, chatVer);
                    if (!string.IsNullOrEmpty(scriptTxt))
                        await _coreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(scriptTxt);
                }

                string url = info.chatset_iscustom ? info.chatset_url : QiUtil.getChatUrl(info.chatset_type);
                if (!string.IsNullOrEmpty(_url))
                    url = _url;
                if (!string.IsNullOrEmpty(url))
                    _coreWebView2.Navigate(url);
                await Task.Yield();
                UpdateBounds();
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "ChatWebview2Host InitializeAsync(" + _chatId + ") error!");
            }
        }

        /// <summary>
        /// For a chat whose proxy is on: a local port, the sing-box config and process; answers the
        /// browser argument for that local proxy, or empty for a direct connection.
        /// </summary>
        private async Task<string> startSingBox(ChatSetObj info)
        {
            if (!info.chatset_isproxy || string.IsNullOrEmpty(info.chatset_proxyhost))
                return string.Empty;
            int port = SingBoxService.GetAvailablePort();
            try
            {
                string configFile = SingBoxService.CreateConfig(_chatId, info.chatset_proxytype, info.chatset_proxyhost,
                    info.chatset_proxyport, info.chatset_proxyusername, info.chatset_proxypassword, port);
                string exePath = SingBoxService.GetSingBoxPath();
                var psi = new ProcessStartInfo(exePath)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(exePath)
                };
                psi.ArgumentList.Add("run");
                psi.ArgumentList.Add("-c");
                psi.ArgumentList.Add(configFile);
                _singBoxProcess = Process.Start(psi);
                QiLog.info("sing-box started for chat " + _chatId + " on 127.0.0.1:" + port);
                for (int i = 0; i < 50 && !_singBoxProcess.HasExited && !QiUtil.IsPortListening(port); i++)
                    await Task.Delay(100);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "start sing-box error!");
            }
            // The browser keeps to the local proxy even when it did not start, so it never goes direct.
            return "--proxy-server=http://127.0.0.1:" + port;
        }

        private void stopSingBox()
        {
            try
            {
                if (_singBoxProcess != null && !_singBoxProcess.HasExited)
                {
                    _singBoxProcess.Kill();
                    _singBoxProcess.WaitForExit(2000);
                }
                _singBoxProcess?.Dispose();
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "stop sing-box error!");
            }
            _singBoxProcess = null;
        }

        /// <summary>
        /// The chat type's script code for QiUtil.getScriptTxt; 0 for a type without a script (custom chats).
        /// </summary>
        private static (int, string) getScriptType(string chatsetType)
        {
            switch (chatsetType)
            {
                case "wechat": return (10, "");
                case "telegram_k": return (20, "K");
                case "telegram_a": return (20, "A");
                case "whatsapp": return (21, "");
                case "line": return (22, "");
                case "linebiz": return (2201, "");
                case "facebook": return (23, "");
                case "fbbiz": return (2301, "");
                case "zalo": return (24, "");
                case "instagram": return (25, "");
                case "twitter": return (26, "");
                case "messenger": return (27, "");
                case "tiktok": return (31, "");
                case "googlevoice": return (32, "");
                case "botim": return (37, "");
                case "discord": return (52, "");
                case "teams": return (93, "");
            }
            return (0, "");
        }

        private void webChatView_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (_coreWebView2 != null)
            {
                _viewBrowser.setAddressTextboxUrl(_coreWebView2.Source.ToString());
            }
        }

        public void Navigate(string url)
        {
            if (_coreWebView2 != null)
            {
                _coreWebView2.Navigate(url);
            }
            else
            {
                _url = url;
            }
        }

        public void ExecuteJavaScript(string jsCode)
        {
            if (_coreWebView2 == null)
                return;
            _ = _coreWebView2.ExecuteScriptAsync(jsCode).ContinueWith(t =>
            {
                if (t.IsFaulted) QiLog.error(t.Exception!, "ExecuteJavaScript error!");
            });
        }

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            _hwnd = WebviewWin32.CreateWindowEx(
                    0, "STATIC", "",
                    0x40000000 | 0x10000000, // WS_CHILD | WS_VISIBLE
                    0, 0, (int)Math.Max(1, Bounds.Width), (int)Math.Max(1, Bounds.Height),
                    parent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (_controller == null)
            {
                _ = InitializeAsync();
            }
            else
            {
                _controller.ParentWindow = _hwnd;
                _controller.IsVisible = true;
                UpdateBounds();
            }
            return new PlatformHandle(_hwnd, "HWND");
        }

        private double GetScalingFactor()
        {
            if (_hwnd != IntPtr.Zero)
            {
                return WebviewWin32.GetDpiForWindow(_hwnd) / 96.0;
            }
            return 1.0;
        }

        private void UpdateBounds()
        {
            if (_controller == null || Bounds.Width <= 0 || Bounds.Height <= 0)
                return;
            try
            {
                double scalingFactor = GetScalingFactor();
                _controller.Bounds = new Rectangle(0, 0,
                    (int)Math.Max(1, Bounds.Width * scalingFactor),
                    (int)Math.Max(1, Bounds.Height * scalingFactor));
            }
            catch { }
        }

        protected override void OnAttachedToVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            Avalonia.Threading.Dispatcher.UIThread.Post(UpdateBounds, Avalonia.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Detaches the controller before its window goes, so switching tabs keeps the chat's browser.
        /// </summary>
        protected override void DestroyNativeControlCore(IPlatformHandle control)
        {
            if (_controller != null)
            {
                _controller.IsVisible = false;
                _controller.ParentWindow = IntPtr.Zero;
            }
            if (_hwnd != IntPtr.Zero)
            {
                WebviewWin32.DestroyWindow(_hwnd);
                _hwnd = IntPtr.Zero;
            }
            base.DestroyNativeControlCore(control);
        }

        public void Dispose()
        {
            _controller?.Close();
            _controller = null;
            _coreWebView2 = null;
            _env = null;
            stopSingBox();
        }
    }
}
