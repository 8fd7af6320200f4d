/*
 * Provides two SOCKS5 client routines and a native host that embeds a WebView2 browser in an
 * Avalonia layout. Socks5ConnectorV2 runs a blocking handshake (greeting, optional
 * username/password sub-negotiation, CONNECT request and reply parsing) and returns a socket
 * tunnelled to the destination. Socks5Connector asynchronously connects to the proxy and exchanges
 * only the method-selection greeting, under a caller or timeout token. Webview2Host creates a
 * Win32 child window when Avalonia asks for a native control, builds the WebView2 environment and
 * controller on it, keeps the controller's pixel bounds in step with the control's size and DPI,
 * and reports address changes to its BaseWebviewBrowser.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Web.WebView2.Core;
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalmeRo.Models;

namespace RalmeRo.TransControls.Webview2Browser
{
    internal static class Socks5Connector
    {
        private const byte SOCKS_VERSION = 0x05;
        private const byte METHOD_NO_AUTH = 0x00;
        private const byte METHOD_USERPASS = 0x02;
        private const byte CMD_CONNECT = 0x01;
        private const byte ATYP_DOMAIN = 0x03;
        private const byte ATYP_IPV4 = 0x01;
        private const byte ATYP_IPV6 = 0x04;

        /// <summary>
        /// Resolves the proxy host and connects to its first address. It then sends a one-method
        /// greeting (no-auth when socksUser is empty, otherwise username/password) and checks the
        /// two-byte reply. On success the connected socket belongs to the caller; failures come
        /// back as results rather than exceptions.
        /// </summary>
        public static async Task<Socks5ConnectResult> ConnectAsync(
            string socksHost, int socksPort,
            string socksUser, string socksPass,
            string destHost, int destPort,
            TimeSpan? overallTimeout,
            CancellationToken cancellationToken)
        {
            // When overallTimeout is given, a linked source cancels on either the caller's token
            // or the timeout; otherwise the caller's token is used as is.
            CancellationTokenSource? timeoutCts = null;
            if (overallTimeout != null)
            {
                timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeoutCts.CancelAfter(overallTimeout.Value);
            }
            var linkedToken = timeoutCts?.Token ?? cancellationToken;
            Socket? socket = null;
            bool ok = false;

            try
            {
                var addrs = await Dns.GetHostAddressesAsync(socksHost);
                var endPoint = new IPEndPoint(addrs[0], socksPort);

                socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
                {
                    NoDelay = true
                };

                // A failed or cancelled step below leaves the socket to the finally block, which
                // closes it.
                await socket.ConnectAsync(endPoint, linkedToken).ConfigureAwait(false);

                // 发送客户端问候
                var helloBuf = string.IsNullOrEmpty(socksUser)
                    ? new byte[] { SOCKS_VERSION, 0x01, METHOD_NO_AUTH }
                    : new byte[] { SOCKS_VERSION, 0x01, METHOD_USERPASS };
                await socket.SendAsync(helloBuf, SocketFlags.None, linkedToken).ConfigureAwait(false);

                // 接收服务器选择
                var recvBuf = new byte[2];
                if (!await RecvExactAsync(socket, recvBuf, 0, 2, linkedToken))
                    return Socks5ConnectResult.Fail("SOCKS5 handshake reply too short.");
                // 0xFF in the method byte means the proxy accepted none of the offered methods.
                if (recvBuf[1] == 0xFF)
                    return Socks5ConnectResult.Fail("SOCKS5 no acceptable auth methods.");

                // Set just before returning so the finally block keeps the socket open for the
                // caller; every earlier exit closes it.
                ok = true;
                return Socks5ConnectResult.Ok(socket);
            }
            catch (OperationCanceledException)
            {
                // Cancellation and socket errors are tagged "retryable:" to set them apart from
                // other failures, which carry the "SOCKS5 exception:" prefix.
                return Socks5ConnectResult.Fail("retryable: canceled");
            }
            catch (SocketException ex)
            {
                return Socks5ConnectResult.Fail("retryable: " + ex.Message);
            }
            catch (Exception ex)
            {
                return Socks5ConnectResult.Fail("SOCKS5 exception: " + ex.Message);
            }
            finally
            {
                if (!ok) socket?.Close();
                timeoutCts?.Dispose();
            }
        }

        /// <summary>
        /// Loops because one receive may return fewer bytes than asked. A zero-byte read (peer
        /// closed) or a socket error gives false, while cancellation propagates as
        /// OperationCanceledException.
        /// </summary>
        private static async Task<bool> RecvExactAsync(Socket socket, byte[] buf, int offset, int needed, CancellationToken token)
        {
            int read = 0;
            while (read < needed)
            {
                int r;
                try
                {
                    r = await socket.ReceiveAsync(new ArraySegment<byte>(buf, offset + read, needed - read),
                        SocketFlags.None, token).ConfigureAwait(false);
                }
                catch (SocketException) { return false; }
                if (r <= 0) return false;
                read += r;
            }
            return true;
        }
    }

    internal static class Socks5ConnectorV2
    {
        private const byte SOCKS_VERSION = 5;
        private const byte METHOD_NO_AUTH = 0x00;
        private const byte METHOD_USERPASS = 0x02;
        private const byte CMD_CONNECT = 0x01;
        private const byte ATYP_IPV4 = 0x01;
        private const byte ATYP_DOMAIN = 0x03;
        private const byte ATYP_IPV6 = 0x04;

        /// <summary>
        /// Performs the SOCKS5 exchange with blocking calls and returns a socket already tunnelled
        /// to destHost:destPort; every failure throws after the socket is closed.
        /// </summary>
        public static Socket Connect(Socks5Config cfg, string destHost, int destPort, int connectTimeoutMs = 5000)
        {
            var addrs = Dns.GetHostAddresses(cfg.Host);
            if (addrs == null || addrs.Length == 0) throw new Exception("DNS 解析失败: " + cfg.Host);
            var ep = new IPEndPoint(addrs[0], cfg.Port);

            var socket = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
            {
                NoDelay = true,
                ReceiveTimeout = connectTimeoutMs,
                SendTimeout = connectTimeoutMs
            };

            try
            {
                // BeginConnect with WaitOne bounds the TCP connect by connectTimeoutMs; the
                // Receive/Send timeouts bound each later handshake read and write.
                var ar = socket.BeginConnect(ep, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(connectTimeoutMs))
                {
                    socket.Close();
                    throw new TimeoutException("SOCKS5 TCP 连接超时");
                }
                socket.EndConnect(ar);

                socket.ReceiveTimeout = connectTimeoutMs;
                socket.SendTimeout = connectTimeoutMs;

                // The greeting is version, method count 1, then the single offered method, e.g. 05
                // 01 02 when a user name is configured.
                byte[] clientHello;
                if (!string.IsNullOrEmpty(cfg.User))
                    clientHello = new byte[] { SOCKS_VERSION, 0x01, METHOD_USERPASS };
                else
                    clientHello = new byte[] { SOCKS_VERSION, 0x01, METHOD_NO_AUTH };

                socket.Send(clientHello);

                var handshakeReply = new byte[2];
                if (!RecvExact(socket, handshakeReply, 0, 2))
                    throw new Exception("SOCKS5 握手失败：回复太短");
                if (handshakeReply[0] != SOCKS_VERSION) throw new Exception($"SOCKS5 握手失败：版本号错误 {handshakeReply[0]}");
                if (handshakeReply[1] == 0xFF) throw new Exception("SOCKS5 握手失败：无可接受的认证方式");

                // Username/password sub-negotiation: version 1, length-prefixed user,
                // length-prefixed password. For user "ab" and password "xyz" the 8 bytes are 01 02
                // 'a' 'b' 03 'x' 'y' 'z'; any status other than 0 in the reply fails.
                if (handshakeReply[1] == METHOD_USERPASS)
                {
                    var userBytes = Encoding.ASCII.GetBytes(cfg.User);
                    var passBytes = Encoding.ASCII.GetBytes(cfg.Pass);
                    if (userBytes.Length > 255 || passBytes.Length > 255) throw new Exception("SOCKS5 认证失败：用户名或密码过长");
                    var auth = new byte[3 + userBytes.Length + passBytes.Length];
                    auth[0] = 0x01;
                    auth[1] = (byte)userBytes.Length;
                    Buffer.BlockCopy(userBytes, 0, auth, 2, userBytes.Length);
                    auth[2 + userBytes.Length] = (byte)passBytes.Length;
                    Buffer.BlockCopy(passBytes, 0, auth, 3 + userBytes.Length, passBytes.Length);

                    socket.Send(auth);
                    var authReply = new byte[2];
                    if (!RecvExact(socket, authReply, 0, 2)) throw new Exception("SOCKS5 认证失败：回复太短");
                    if (authReply[1] != 0x00) throw new Exception($"SOCKS5 认证失败：code={authReply[1]}");
                }

                byte atyp;
                byte[] addrField;
                // IPv4 and IPv6 literals are sent as raw 4 or 16 bytes; anything else goes as a
                // domain name prefixed by its length, e.g. "example.com" becomes 0x0B followed by
                // 11 bytes.
                if (IPAddress.TryParse(destHost, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    atyp = ATYP_IPV4; addrField = ip.GetAddressBytes();
                }
                else if (ip != null && ip.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    atyp = ATYP_IPV6; addrField = ip.GetAddressBytes();
                }
                else
                {
                    var domainBytes = Encoding.ASCII.GetBytes(destHost);
                    atyp = ATYP_DOMAIN;
                    addrField = new byte[1 + domainBytes.Length];
                    addrField[0] = (byte)domainBytes.Length;
                    Buffer.BlockCopy(domainBytes, 0, addrField, 1, domainBytes.Length);
                }

                // Port in network byte order: 443 gives 0x01 0xBB.
                var portBytes = new byte[] { (byte)((destPort >> 8) & 0xFF), (byte)(destPort & 0xFF) };
                // Request layout is VER CMD RSV ATYP ADDR PORT; an IPv4 destination makes it 4 + 4
                // + 2 = 10 bytes.
                var req = new byte[4 + addrField.Length + 2];
                req[0] = SOCKS_VERSION;
                req[1] = CMD_CONNECT;
                req[2] = 0x00;
                req[3] = atyp;
                Buffer.BlockCopy(addrField, 0, req, 4, addrField.Length);
                Buffer.BlockCopy(portBytes, 0, req, 4 + addrField.Length, 2);

                socket.Send(req);

                var connReply = new byte[4];
                if (!RecvExact(socket, connReply, 0, 4)) throw new Exception("SOCKS5 回复太短（header）");
                if (connReply[0] != SOCKS_VERSION) throw new Exception($"SOCKS5 回复版本错误: {connReply[0]}");
                byte rep = connReply[1];
                // A reply code of 0 means the proxy connected to the destination; any other code
                // aborts.
                if (rep != 0x00) throw new Exception($"SOCKS5 连接失败，rep={rep}");

                // The bound address and port in the reply are read and discarded so the next byte
                // on the socket is the destination's data. A domain-typed reply first yields its
                // one-byte length.
                byte aType = connReply[3];
                int boundLen;
                switch (aType)
                {
                    case ATYP_IPV4: boundLen = 4; break;
                    case ATYP_IPV6: boundLen = 16; break;
                    case ATYP_DOMAIN:
                        var lenBuf = new byte[1];
                        if (!RecvExact(socket, lenBuf, 0, 1)) throw new Exception("SOCKS5 域名长度回复太短");
                        boundLen = lenBuf[0];
                        break;
                    default:
                        throw new Exception($"SOCKS5 回复 ATYP 无效: {aType}");
                }

                var boundRest = new byte[boundLen + 2];
                if (!RecvExact(socket, boundRest, 0, boundRest.Length)) throw new Exception("SOCKS5 回复 BND 地址/端口太短");

                return socket;
            }
            catch
            {
                // A failed connect, greeting, authentication or CONNECT closes the socket.
                try { socket.Close(); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Receive may return partial data, so this loops until the needed bytes arrive; a receive
        /// timeout or other socket error, or a closed connection, returns false.
        /// </summary>
        private static bool RecvExact(Socket socket, byte[] buf, int offset, int needed)
        {
            int read = 0;
            while (read < needed)
            {
                int r;
                try { r = socket.Receive(buf, offset + read, needed - read, SocketFlags.None); }
                catch (SocketException) { return false; }
                if (r <= 0) return false;
                read += r;
            }
            return true;
        }
    }

    /// <summary>
    /// Hosts a WebView2 controller inside a Win32 child window handed to Avalonia as the native
    /// control. The controller outlives its window: destroying the native control only detaches it,
    /// and a later CreateNativeControlCore reparents it.
    /// </summary>
    public class Webview2Host : NativeControlHost, IDisposable
    {
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// Child window from CreateNativeControlCore; InitializeAsync creates the controller on it,
        /// and DestroyNativeControlCore resets it to zero.
        /// </summary>
        private IntPtr _hwnd;
        private Microsoft.Web.WebView2.Core.CoreWebView2Controller? _controller;
        private CoreWebView2Environment? _env;
        CoreWebView2? _coreWebView2;

        private bool _initialized;

        /// <summary>
        /// URL used when InitializeAsync is called with an empty url; Navigate writes here before
        /// the browser exists.
        /// </summary>
        private string _url = string.Empty;
        private BaseWebviewBrowser _viewBrowser;

        public Webview2Host(string url,BaseWebviewBrowser viewBrowser )
        {
            _url = url;
            _viewBrowser = viewBrowser;
            // Every size change resizes the controller; UpdateBounds ignores the call until a
            // controller exists.
            this.GetObservable(Avalonia.Visual.BoundsProperty).Subscribe(_ => { UpdateBounds(); }
            );
        }

       
        /// <summary>
        /// Runs once. It picks an environment from the installed runtime or from
        /// QiUtil.getWebview2RuntimePath, creates the controller on _hwnd, hooks address changes,
        /// then navigates. It needs _hwnd, so it is started from CreateNativeControlCore.
        /// </summary>
        public async Task InitializeAsync( string url)
        {
            if (_initialized)
                return;
            if (QiUtil.IsWebView2Installed())
            {
                _env = await CoreWebView2Environment.CreateAsync();
            }
            else
            {
                _env = await CoreWebView2Environment.CreateAsync( QiUtil.getWebview2RuntimePath());
            }

            _controller = await _env.CreateCoreWebView2ControllerAsync(_hwnd);
            _coreWebView2 = _controller.CoreWebView2;
            _coreWebView2.SourceChanged += webChatView_SourceChanged;

            _initialized = true;

            // Developer tools are turned off when QiUtil.getAppIsProd returns true.
            if (QiUtil.getAppIsProd())
            {
                _coreWebView2.Settings.AreDevToolsEnabled = false;
            };
            if (string.IsNullOrEmpty(url))
            {
                url = _url;
            }
            _coreWebView2.Navigate(url);
            await Task.Yield(); // 让 UI 线程处理窗口消息
            // Sizing here covers bound changes that arrived before the controller existed, when
            // UpdateBounds returned early.
            UpdateBounds();
        }
        /// <summary>
        /// Mirrors each new page address into the owning browser's address box.
        /// </summary>
        private void webChatView_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (_coreWebView2 != null)
            {
                _viewBrowser.setAddressTextboxUrl(_coreWebView2.Source.ToString());
            }
        }
        /// <summary>
        /// Before initialization the URL is only remembered; InitializeAsync, called with an empty
        /// url, then navigates to it.
        /// </summary>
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

        protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
        {
            // The STATIC child window is sized to the control, at least 1x1, so a control that
            // isn't yet measured still gets a valid window.
            _hwnd = WebviewWin32.CreateWindowEx(
                    0, "STATIC", "",
                    0x40000000 | 0x10000000, // WS_CHILD | WS_VISIBLE
                    0, 0, (int)Math.Max(1, Bounds.Width), (int)Math.Max(1, Bounds.Height),
                    parent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (_controller == null)
            {
                var initialUrl = string.Empty;
                // Initialization is started without awaiting, because this method must return the
                // handle synchronously; a failure is only logged.
                _ = InitializeAsync(initialUrl).ContinueWith(t =>
                {
                    if (t.IsFaulted) QiLog.error(t.Exception!, "Webview2Host InitializeAsync error!");
                });
            }
            else
            {
                // On re-creation the existing controller is moved onto the new window and resized
                // instead of being rebuilt.
                _controller.ParentWindow = _hwnd;
                _controller.IsVisible = true;
                UpdateBounds();
            }
            return new PlatformHandle(_hwnd, "HWND");
        }
        /// <summary>
        /// Converts logical units to physical pixels using the window's DPI: 144 DPI gives 1.5 and
        /// 96 gives 1.0. Before the window exists, 1.0 is assumed.
        /// </summary>
        private double GetScalingFactor()
        {
            if (_hwnd != IntPtr.Zero)
            {
                return GetDpiForWindow(_hwnd) / 96.0;  // 96 DPI 是基准
            }
            return 1.0;  // 默认比例为 1
        }
        /// <summary>
        /// Controller bounds are in physical pixels while Bounds are Avalonia logical units, so an
        /// 800x600 control at scale 1.5 becomes 1200x900. Skipped until a controller exists and the
        /// control has a positive size.
        /// </summary>
        private void UpdateBounds()
        {
            if (_controller == null || Bounds.Width <= 0 || Bounds.Height <= 0)
                return;

            // 获取当前 DPI 缩放比例
            try
            {
                double scalingFactor = GetScalingFactor();

                // 调整 Bounds 适配 DPI 缩放
                _controller.Bounds = new Rectangle(0, 0,
                    (int)Math.Max(1, (Bounds.Width * scalingFactor)),
                     (int)Math.Max(1, (Bounds.Height * scalingFactor)));
            }
            catch { }
        }
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // Posted at Render priority so the call runs after layout has given the control its
            // bounds.
            Avalonia.Threading.Dispatcher.UIThread.Post(UpdateBounds, Avalonia.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Hides and unparents the controller before destroying the window it lives in, so the
        /// controller can be reattached to a later window.
        /// </summary>
        protected override void DestroyNativeControlCore(IPlatformHandle control)
        {
            if (_controller != null)
            {
                _controller.IsVisible = false;
                _controller.ParentWindow = IntPtr.Zero; // 解除父窗口绑定
            }
            if (_hwnd != IntPtr.Zero)
            {
                WebviewWin32.DestroyWindow(_hwnd);  // ✅ 确保 WebView2 窗口被释放
                _hwnd = IntPtr.Zero;  // ✅ 设为 Zero，防止多次调用
            }
            base.DestroyNativeControlCore(control);
        }

        /// <summary>
        /// Closes the WebView2 controller and clears the references to it, its core and its
        /// environment.
        /// </summary>
        public  void Dispose()
        {
            _controller?.Close();
            _controller = null;
            _coreWebView2 = null;  // 显式释放 WebView2
            _env = null;
        }
    }
}
