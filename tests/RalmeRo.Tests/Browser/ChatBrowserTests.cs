using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalmeRo.Models;
using RalmeRo.Models.Api.Script;
using RalmeRo.Models.ChatViewUtil;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.SingBox;
using RalmeRo.TransControls.Chat;
using RalmeRo.TransControls.Webview2Browser;
using Xunit;

namespace RalmeRo.Tests.Browser
{
    internal static class BrowserData
    {
        public static int freePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A fresh data folder with a signed-in user and one chat; answers the chat's id.
        public static string addChat(Action<ChatsetEntity> set)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralmero-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            using (var db = new CurruserContext())
            {
                db.Add(new CurruserEntity { curruser_id = 1, curruser_uid = "u-browser", curruser_isactive = true, curruser_expires = DateTime.Now.AddDays(1) });
                db.SaveChanges();
            }
            var chat = new ChatsetEntity { chatset_id = 42, chatset_groupid = 1, chatset_uid = "u-browser", chatset_title = "chat" };
            set(chat);
            using (var db = new ChatsetContext())
            {
                db.Add(chat);
                db.SaveChanges();
            }
            return "42";
        }

        // Loopback web server answering "<name> <path> <body>".
        public static HttpListener webServer(string name, out int port)
        {
            var web = new HttpListener();
            port = freePort();
            web.Prefixes.Add($"http://127.0.0.1:{port}/");
            web.Start();
            Task.Run(async () =>
            {
                while (web.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await web.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var answer = Encoding.UTF8.GetBytes($"{name} {ctx.Request.Url!.AbsolutePath} {body}".Trim());
                    ctx.Response.ContentLength64 = answer.Length;
                    ctx.Response.OutputStream.Write(answer);
                    ctx.Response.Close();
                }
            });
            return web;
        }
    }

    // Loopback API answering script/getscript with the encoded text "script of <code>" (as the models tests do: the script cache is shared).
    internal sealed class ScriptServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ScriptServer()
        {
            int port = BrowserData.freePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    var req = JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd());
                    string body = ctx.Request.Url!.AbsolutePath == "/script/getscript" ? ScriptUtil.Encode("script of " + req["code"]) : "";
                    ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
                    ctx.Response.Close();
                }
            });
            File.WriteAllText(Path.Combine(QiUtil.getAppRootPath(), "line.json"),
                JsonConvert.SerializeObject(new { webApiUrl = $"http://127.0.0.1:{port}/" }));
        }

        public void Dispose() => _listener.Close();
    }

    // Loopback SOCKS5 proxy with username/password; records the credentials it was given.
    internal sealed class Socks5Server : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string Auth = "";

        public Socks5Server()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient c;
                    try { c = await _listener.AcceptTcpClientAsync(); } catch { return; }
                    _ = Task.Run(() => serve(c));
                }
            });
        }

        private async Task serve(TcpClient c)
        {
            using var _ = c;
            var s = c.GetStream();
            async Task<byte[]> read(int n) { var b = new byte[n]; await s.ReadExactlyAsync(b); return b; }
            var hello = await read(2);
            var methods = await read(hello[1]);
            if (!methods.Contains((byte)2)) { await s.WriteAsync(new byte[] { 5, 0xFF }); return; }
            await s.WriteAsync(new byte[] { 5, 2 });
            await read(1);
            string user = Encoding.ASCII.GetString(await read((await read(1))[0]));
            string pass = Encoding.ASCII.GetString(await read((await read(1))[0]));
            Auth = user + ":" + pass;
            await s.WriteAsync(new byte[] { 1, 0 });
            var head = await read(4);
            string host = head[3] == 1 ? new IPAddress(await read(4)).ToString() : Encoding.ASCII.GetString(await read((await read(1))[0]));
            var p = await read(2);
            using var target = new TcpClient();
            await target.ConnectAsync(host, p[0] * 256 + p[1]);
            await s.WriteAsync(new byte[] { 5, 0, 0, 1, 127, 0, 0, 1, 0, 0 });
            var t = target.GetStream();
            await Task.WhenAny(s.CopyToAsync(t), t.CopyToAsync(s));
        }

        public void Dispose() => _listener.Stop();
    }

    public class ChatBrowserTests
    {
        [AvaloniaFact]
        public async Task ChatSetup_RegistersCallback_AddsTypeScript_OpensChatAddress_Direct()
        {
            string chatId = BrowserData.addChat(c => c.chatset_type = "telegram_a");
            using var api = new ScriptServer();
            var host = new ChatWebview2Host(1, chatId, new ChatView(), new ChatWebviewBrowser());
            await host.InitializeAsync();

            var core = host.CoreWebView2!;
            Assert.Equal("https://web.telegram.org/a/", core.Source);
            Assert.IsType<ChatCallbackFunc>(core.HostObjects[ChatWebview2Host.HOSTOBJECTNAME]);
            Assert.Equal(new[] { "script of TeleGram_A" }, core.DocumentScripts.Values);
            Assert.Equal(QiUtil.getViewUserPath(chatId), core.Environment.UserDataFolder);
            Assert.Equal("", core.Environment.Options.AdditionalBrowserArguments);
            host.Dispose();
        }

        [AvaloniaFact]
        public async Task ChatProxy_Socks5_ForwardsThroughSingBox_AndEndsItOnDispose()
        {
            using var socks = new Socks5Server();
            string chatId = BrowserData.addChat(c =>
            {
                c.chatset_iscustom = true;
                c.chatset_url = "https://chat.example.test/";
                c.chatset_isproxy = true;
                c.chatset_proxytype = "socks5";
                c.chatset_proxyhost = "127.0.0.1";
                c.chatset_proxyport = socks.Port.ToString();
                c.chatset_proxyusername = "user1";
                c.chatset_proxypassword = "pass1";
            });
            using var api = new ScriptServer();
            var web = BrowserData.webServer("page", out int webPort);

            var host = new ChatWebview2Host(1, chatId, new ChatView(), new ChatWebviewBrowser());
            await host.InitializeAsync();
            var core = host.CoreWebView2!;
            Assert.Equal("https://chat.example.test/", core.Source);
            string arg = core.Environment.Options.AdditionalBrowserArguments;
            Assert.StartsWith("--proxy-server=http://127.0.0.1:", arg);
            int port = int.Parse(arg.Substring(arg.LastIndexOf(':') + 1));

            using (var http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{port}"), UseProxy = true }))
                Assert.Equal("page /hello", await http.GetStringAsync($"http://127.0.0.1:{webPort}/hello"));
            Assert.Equal("user1:pass1", socks.Auth);

            host.Dispose();
            Assert.False(QiUtil.IsPortListening(port));
            web.Close();
        }

        [Fact]
        public void SingBoxConfig_KeepsAQuoteAndABackslashInProxyCredentials()
        {
            BrowserData.addChat(c => { });
            var outbound = JObject.Parse(File.ReadAllText(SingBoxService.CreateConfig("42", "socks5", "127.0.0.1", "1080", "us\"er", "pa\\ss", 1234)))["outbounds"]![0]!;
            Assert.Equal(("us\"er", "pa\\ss"), ((string)outbound["username"]!, (string)outbound["password"]!));
        }

        [Fact]
        public void HttpProxy_PostWithHeaderAndBodyInOneSend_IsAnswered()
        {
            using var socks = new Socks5Server();
            using var proxy = new HttpToSocks5ProxyServerV2(IPAddress.Loopback, new Socks5Config("127.0.0.1", socks.Port, "u", "p"));
            proxy.Start();
            using var web = BrowserData.webServer("a", out int webPort);
            using var c = new TcpClient("127.0.0.1", proxy.ActualLocalPort) { ReceiveTimeout = 5000 };
            c.Client.Send(Encoding.ASCII.GetBytes($"POST http://127.0.0.1:{webPort}/p HTTP/1.1\r\nHost: 127.0.0.1:{webPort}\r\nContent-Length: 4\r\n\r\nbody"));
            string got = "";
            var buf = new byte[4096];
            while (!got.EndsWith("a /p body"))
            {
                int n = c.GetStream().Read(buf);
                Assert.True(n > 0, got);
                got += Encoding.ASCII.GetString(buf, 0, n);
            }
        }

        [Fact]
        public async Task HttpProxy_KeepAliveRequestToAnotherHost_ReachesThatHost()
        {
            using var socks = new Socks5Server();
            using var proxy = new HttpToSocks5ProxyServerV2(IPAddress.Loopback, new Socks5Config("127.0.0.1", socks.Port, "u", "p"));
            proxy.Start();
            using var a = BrowserData.webServer("a", out int portA);
            using var b = BrowserData.webServer("b", out int portB);
            using var http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy($"http://127.0.0.1:{proxy.ActualLocalPort}"), UseProxy = true });
            Assert.Equal("a /1", await http.GetStringAsync($"http://127.0.0.1:{portA}/1"));
            Assert.Equal("b /2", await http.GetStringAsync($"http://127.0.0.1:{portB}/2"));
        }

        [Fact]
        public async Task Socks5Connect_GreetingAnsweredAfter300ms_Connects()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            _ = Task.Run(async () =>
            {
                using var c = await l.AcceptTcpClientAsync();
                await Task.Delay(300);
                await c.GetStream().WriteAsync(new byte[] { 5, 0 });
            });
            var r = await Socks5Connector.ConnectAsync("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port, "", "", "example.test", 80,
                TimeSpan.FromSeconds(5), CancellationToken.None);
            Assert.True(r.Success, r.Error);
            r.Socket.Close();
            l.Stop();
        }
    }
}
