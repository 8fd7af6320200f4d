// Stand-in for Microsoft.Web.WebView2.Core: the environment, controller and browser members this
// project calls. It renders nothing: it keeps what it is given (address, host objects, scripts)
// for checks to read, raises SourceChanged on Navigate and prints one line per navigation and per
// script run.
using System.Drawing;

namespace Microsoft.Web.WebView2.Core
{
    public class WebView2RuntimeNotFoundException : Exception
    {
        public WebView2RuntimeNotFoundException(string message) : base(message) { }
    }

    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string? additionalBrowserArguments = null)
        {
            AdditionalBrowserArguments = additionalBrowserArguments ?? string.Empty;
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        public string BrowserExecutableFolder { get; private set; } = string.Empty;
        public string UserDataFolder { get; private set; } = string.Empty;
        public CoreWebView2EnvironmentOptions Options { get; private set; } = new();

        /// <summary>
        /// Starts from the fixed runtime in browserExecutableFolder (it must hold msedgewebview2.exe);
        /// without a folder it looks for an installed runtime, of which this machine has none.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null,
            string? userDataFolder = null, CoreWebView2EnvironmentOptions? options = null)
        {
            if (string.IsNullOrEmpty(browserExecutableFolder))
                throw new WebView2RuntimeNotFoundException("No installed WebView2 runtime.");
            if (!File.Exists(Path.Combine(browserExecutableFolder, "msedgewebview2.exe")))
                throw new WebView2RuntimeNotFoundException("msedgewebview2.exe not found in " + browserExecutableFolder);
            var env = new CoreWebView2Environment
            {
                BrowserExecutableFolder = browserExecutableFolder,
                UserDataFolder = userDataFolder ?? string.Empty,
                Options = options ?? new CoreWebView2EnvironmentOptions()
            };
            if (!string.IsNullOrEmpty(env.UserDataFolder)) Directory.CreateDirectory(env.UserDataFolder);
            Console.WriteLine($"[WebView2] environment runtime={browserExecutableFolder} data={env.UserDataFolder} args={env.Options.AdditionalBrowserArguments}");
            return Task.FromResult(env);
        }

        public Task<CoreWebView2Controller> CreateCoreWebView2ControllerAsync(IntPtr parentWindow)
        {
            return Task.FromResult(new CoreWebView2Controller(this, parentWindow));
        }
    }

    public class CoreWebView2Controller
    {
        internal CoreWebView2Controller(CoreWebView2Environment env, IntPtr parentWindow)
        {
            ParentWindow = parentWindow;
            CoreWebView2 = new CoreWebView2(env);
        }

        public CoreWebView2 CoreWebView2 { get; private set; }
        public IntPtr ParentWindow { get; set; }
        public Rectangle Bounds { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
            IsVisible = false;
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
        public bool IsNewDocument { get; internal set; }
    }

    public class CoreWebView2
    {
        private int _scriptId;

        internal CoreWebView2(CoreWebView2Environment env)
        {
            Environment = env;
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new();
        public string Source { get; private set; } = "about:blank";
        public event EventHandler<CoreWebView2SourceChangedEventArgs>? SourceChanged;

        /// <summary>Host objects by the name the page sees them under.</summary>
        public Dictionary<string, object> HostObjects { get; } = new();
        /// <summary>Scripts run in every new document, by id.</summary>
        public Dictionary<string, string> DocumentScripts { get; } = new();
        /// <summary>Scripts given to ExecuteScriptAsync, in order.</summary>
        public List<string> ExecutedScripts { get; } = new();

        public void Navigate(string uri)
        {
            // Like the real browser, a malformed address is refused.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out _))
                throw new ArgumentException("Value does not fall within the expected range.", nameof(uri));
            Source = uri;
            Console.WriteLine($"[WebView2] navigate {uri} (data={Environment.UserDataFolder})");
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs { IsNewDocument = true });
            foreach (var script in DocumentScripts)
                Console.WriteLine($"[WebView2] run document script {script.Key} ({script.Value.Length} chars) on {uri}");
        }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            HostObjects[name] = rawObject;
            Console.WriteLine($"[WebView2] host object chrome.webview.hostObjects.{name} = {rawObject.GetType().FullName}");
        }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            string id = (++_scriptId).ToString();
            DocumentScripts[id] = javaScript;
            Console.WriteLine($"[WebView2] document script {id} added ({javaScript.Length} chars)");
            return Task.FromResult(id);
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            ExecutedScripts.Add(javaScript);
            Console.WriteLine($"[WebView2] execute script on {Source}: {javaScript}");
            return Task.FromResult("null");
        }
    }
}
