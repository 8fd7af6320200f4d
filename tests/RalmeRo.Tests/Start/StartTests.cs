/*
 * Drives the sign-in, password-change and start-window code against a local HTTP responder and a
 * throwaway data folder. Each test first calls StartData.fresh, then creates a Responder, which
 * writes line.json into that folder so the program's API base URL names the responder's port. The
 * order matters: if fresh ran later, line.json and any stored account would land in the previous
 * test's folder. Responder records every request path and body in Calls, so a test can check both
 * what was sent and that a refused input sent nothing.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalmeRo.Models;
using RalmeRo.Models.Api.Member;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Entity;
using RalmeRo.TransControls.Login;
using Xunit;

namespace RalmeRo.Tests.Start
{
    // The test's own loopback API: answers each POST with what the test's function returns.
    internal sealed class Responder : IDisposable
    {
        /// <summary>
        /// Serves the chosen loopback port; closing it in Dispose ends the accept loop below.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Each request received, in arrival order, as its path without surrounding slashes and its
        /// parsed JSON body; the loop adds to it from a pool thread while holding a lock on the
        /// list itself.
        /// </summary>
        public readonly List<(string path, JObject body)> Calls = new();

        /// <summary>
        /// answer gets the trimmed path and the request body and may return any object, which is
        /// sent back serialized as JSON.
        /// </summary>
        public Responder(Func<string, JObject, object> answer)
        {
            // Binding to port 0 makes the OS pick a free port, which is read and released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener requires each prefix to end with '/'.
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            // The accept loop runs in the background so the constructor returns at once; each
            // request is answered in full before the next is accepted.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContextAsync throws once the listener is closed, and the loop then ends
                    // quietly.
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // An empty body becomes an empty object, so lookups such as req["username"]
                    // give null instead of failing.
                    JObject req = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                    string path = ctx.Request.Url!.AbsolutePath.Trim('/');
                    lock (Calls) Calls.Add((path, req));
                    // Anonymous objects and MemberLoginResponse are both serialized with
                    // Newtonsoft, so their property names become the JSON keys as written.
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer(path, req)));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes);
                    // Close sends the response and ends this request.
                    ctx.Response.Close();
                }
            });
            // Point the program at this responder (data folder set by StartData.fresh()).
            File.WriteAllText(Path.Combine(QiUtil.getAppRootPath(), "line.json"),
                JsonConvert.SerializeObject(new { webApiUrl = $"http://127.0.0.1:{port}/" }));
        }

        /// <summary>
        /// Stops accepting, which makes the pending GetContextAsync throw and ends the background
        /// loop.
        /// </summary>
        public void Dispose() => _listener.Close();
    }

    /// <summary>
    /// Shared setup: a new data folder, a ready-made successful sign-in answer, and the answer
    /// function for member/login.
    /// </summary>
    internal static class StartData
    {
        // A fresh data folder (XDG_CONFIG_HOME) before anything touches QiUtil paths.
        public static void fresh()
        {
            // The GUID in "N" form (32 hex digits, no dashes) gives each test its own folder, so
            // no account or setting carries over.
            string dir = Path.Combine(Path.GetTempPath(), "ralmero-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only this process's environment changes; because all tests share it, they run one
            // after another.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        }

        /// <summary>
        /// The token is "tok-" plus the uid, and name equals the uid, e.g. uid "u1" gives token
        /// "tok-u1", which the password-change test expects to be sent back.
        /// </summary>
        public static MemberLoginResponse login(string uid, DateTime expires) =>
            new MemberLoginResponse { success = true, uid = uid, token = "tok-" + uid, name = uid, expires = expires };

        // The stand-in's rule: demo/demo123 signs in, anything else is refused with a message.
        public static object memberLogin(string path, JObject req) =>
            (string?)req["username"] == "demo" && (string?)req["password"] == "demo123"
                ? login("u-demo", DateTime.Now.AddDays(30))
                : new { success = false, message = "账号或密码错误" };
    }

    /// <summary>
    /// Each test builds LoginViewModel with a null argument, sets the fields, awaits LoginCommand,
    /// then checks the message, the recorded requests and the stored account.
    /// </summary>
    public class LoginViewModelTests
    {
        [AvaloniaFact]
        public async Task RefusedSignIn_ShowsServerMessage_AndStoresNothing()
        {
            StartData.fresh();
            using var api = new Responder(StartData.memberLogin);
            // Right user name with a wrong password, so the answer function returns success false
            // with its message.
            var vm = new LoginViewModel(null) { UserName = "demo", Password = "wrong123" };

            await vm.LoginCommand.ExecuteAsync(null);

            // The shown message is the server's text unchanged.
            Assert.Equal("账号或密码错误", vm.Message);
            // Single also proves that exactly one request was made.
            Assert.Equal("member/login", api.Calls.Single().path);
            // A refused sign-in leaves no active account in storage.
            Assert.Null(new Curruser().getActiveCurrUser());
        }

        [AvaloniaFact]
        public async Task SignIn_StoresActiveAccount_AndRemembersIt()
        {
            StartData.fresh();
            using var api = new Responder(StartData.memberLogin);
            // IsRemind true asks for the user name and password to be kept for the next sign-in.
            var vm = new LoginViewModel(null) { UserName = "demo", Password = "demo123", IsRemind = true };

            await vm.LoginCommand.ExecuteAsync(null);

            // Reads the stored account back through Curruser.
            CurruserEntity? user = new Curruser().getActiveCurrUser();
            Assert.Equal("u-demo", user?.curruser_uid);
            Assert.Equal("tok-u-demo", user?.curruser_token);
            // A new view model starting with the remembered values shows the credentials and flag
            // were saved, not just held in memory.
            var next = new LoginViewModel(null);
            Assert.Equal(("demo", "demo123", true), (next.UserName, next.Password, next.IsRemind));
        }

        [AvaloniaFact]
        public async Task EmptyOrMalformedFields_AreRefusedBeforeAnyRequest()
        {
            // Three invalid inputs in turn, each checked against its own message; none may reach
            // the responder.
            StartData.fresh();
            using var api = new Responder(StartData.memberLogin);
            var vm = new LoginViewModel(null) { UserName = "", Password = "demo123" };
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.Equal("请输入账号!", vm.Message);

            vm.UserName = "demo";
            vm.Password = "";
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.Equal("请输入密码!", vm.Message);

            // Only letters passes the empty check but fails the format check; only the start of
            // the message is compared.
            vm.Password = "onlyletters";
            await vm.LoginCommand.ExecuteAsync(null);
            Assert.StartsWith("密码格式不正确", vm.Message);
            // Calls is still empty after all three attempts, so validation happens before any
            // request.
            Assert.Empty(api.Calls);
        }
    }

    /// <summary>
    /// Password-change tests run with a stored signed-in account, because the request carries its
    /// uid and token.
    /// </summary>
    public class ChangePasswordViewModelTests
    {
        [AvaloniaFact]
        public async Task ChangePassword_SendsSignedInAccount_AndShowsServerAnswer()
        {
            StartData.fresh();
            // Accepts the change only when oldpassword is "demo123", otherwise returns a refusal
            // message.
            using var api = new Responder((path, req) => (string?)req["oldpassword"] == "demo123"
                ? new { success = true, message = "ok" }
                : new { success = false, message = "原密码错误" });
            // Stores u1 with token tok-u1, valid for one more day, as the signed-in account.
            new Curruser().saveLoginUser(StartData.login("u1", DateTime.Now.AddDays(1)));
            // Sets remembered credentials so the test can check that the new password replaces the
            // remembered one.
            new Curruser().setRemindInfo(true, "demo", "demo123");
            var vm = new ChangePasswordViewModel(null) { OldPassword = "bad123", NewPassword = "newpass1", RepeatPassword = "newpass1" };

            // The wrong old password gets the server's refusal, and IsSuccess stays false.
            await vm.ChangePasswordCommand.ExecuteAsync(null);
            Assert.Equal("原密码错误", vm.Message);
            Assert.False(vm.IsSuccess);

            // The same view model is reused; only the old password changes.
            vm.OldPassword = "demo123";
            await vm.ChangePasswordCommand.ExecuteAsync(null);
            Assert.True(vm.IsSuccess);
            // Last is the accepted request; its body must carry the signed-in uid and token plus
            // the new password.
            var (path, body) = api.Calls.Last();
            Assert.Equal("member/changepassword", path);
            Assert.Equal(("u1", "tok-u1", "newpass1"), ((string?)body["uid"], (string?)body["token"], (string?)body["newpassword"]));
            // After success the remembered password is the new one.
            Assert.Equal("newpass1", new Curruser().getRemindInfo().password);
        }

        [AvaloniaFact]
        public async Task MismatchedRepeat_IsRefusedWithoutRequest()
        {
            StartData.fresh();
            // This responder would accept anything, so an empty Calls list proves the mismatch was
            // caught locally.
            using var api = new Responder((path, req) => new { success = true, message = "ok" });
            new Curruser().saveLoginUser(StartData.login("u1", DateTime.Now.AddDays(1)));
            var vm = new ChangePasswordViewModel(null) { OldPassword = "demo123", NewPassword = "newpass1", RepeatPassword = "newpass2" };

            await vm.ChangePasswordCommand.ExecuteAsync(null);

            Assert.Equal("两次输入的新密码不一致!", vm.Message);
            Assert.Empty(api.Calls);
        }
    }

    /// <summary>
    /// App.buildStartWindow picks the first window from the stored account; only the window's type
    /// is checked.
    /// </summary>
    public class StartWindowTests
    {
        [AvaloniaFact]
        public void ActiveUnexpiredAccount_OpensMainWindow()
        {
            StartData.fresh();
            // An expiry one day ahead keeps the account current.
            new Curruser().saveLoginUser(StartData.login("u1", DateTime.Now.AddDays(1)));
            Assert.IsType<MainWindow>(App.buildStartWindow());
        }

        [AvaloniaFact]
        public void ExpiredAccount_OpensSignIn_EvenWithLeftoverSession()
        {
            StartData.fresh();
            // The session JSON of the last run still holds the account; the start drops it and
            // goes by the database row, whose expiry has passed.
            new Curruser().saveLoginUser(StartData.login("u1", DateTime.Now.AddMinutes(-1)));
            // Expired one minute ago, so the sign-in window is chosen.
            Assert.IsType<LoginWindow>(App.buildStartWindow());
        }
    }
}
