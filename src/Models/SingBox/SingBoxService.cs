/*
 * Prepares per-chat proxy tunnels for the sing-box executable and cleans them up. GetAvailablePort
 * picks a free local port. CreateConfig writes a JSON config whose local HTTP listener forwards
 * through a SOCKS or HTTP outbound to the remote proxy. GetSingBoxPath locates the binary that
 * matches the process architecture, and CleanAllSingBox kills running instances and deletes the
 * generated configs. Each config and DNS-cache file name includes the chat id, so chats do not
 * overwrite each other's files. Remote host names are resolved once and kept in a static
 * dictionary shared by every call in the process.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using RalmeRo.Models;

namespace RalmeRo.Models.SingBox
{
    public class SingBoxService
    {
        /// <summary>
        /// 获取可用的本地随机监听端口
        /// </summary>
        public static int GetAvailablePort()
        {
            // 创建一个临时 TCP 监听器并让系统分配一个随机可用端口
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 makes the operating system choose a free port. Stopping the listener releases
            // that port for sing-box to bind, but nothing reserves it in between.
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // 代理出站的标签
        private const string _sbProxyOutTag = "proxy-out";

        // DNS 缓存池：键为域名，值为已解析的 IP
        private static readonly ConcurrentDictionary<string, string> _dnsCachePool = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 预解析目标域名，以解决某些 HTTP 代理对端口的欺骗机制
        /// </summary>
        private static string ResolveRemoteHost(string remoteHost)
        {
            // 如果本身就是 IP，直接返回
            if (System.Net.IPAddress.TryParse(remoteHost, out _)) return remoteHost;

            // 从池子中查缓存
            if (_dnsCachePool.TryGetValue(remoteHost, out string? cachedIp))
            {
                // A cached answer skips DNS entirely, so later configs for the same host reuse the
                // first address found.
                return cachedIp;
            }

            try
            {
                // 只做一次解析，不放入每一个 Chat ID 路径下导致灾难性的 IO 和锁等待
                var addresses = System.Net.Dns.GetHostAddresses(remoteHost);
                if (addresses != null && addresses.Length > 0)
                {
                    // 优先匹配 IPv4，因为相当部分中转节点底层没有支持 IPv6 表达
                    var resolvedIp = addresses.FirstOrDefault(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString() ?? addresses[0].ToString();
                    // Only successful lookups are cached, so a host that failed to resolve is
                    // tried again on the next call.
                    _dnsCachePool.TryAdd(remoteHost, resolvedIp);
                    return resolvedIp;
                }
            }
            catch
            {
                QiLog.warn("[Dial-up] DNS Pre-resolve failed for " + remoteHost);
            }
            // When resolution fails or returns nothing, the hostname itself is written into the
            // config as the server.
            return remoteHost;
        }

        /// <summary>
        /// 创建当前会话专属的 sing-box 动态拨号配置文件
        /// </summary>
        public static string CreateConfig(string chatId, string proxyType, string remoteHost,
            string remotePort, string user, string pass, int localPort)
        {
            // 强解析解决某些工具衍生的乱码冒号
            if (!int.TryParse(remotePort?.Trim(), out int port))
            {
                // A null, blank or non-numeric port falls back to 443.
                port = 443;
            }

            // 用户名与密码按 JSON 字符串转义，引号或反斜杠不破坏配置
            user = HttpUtility.JavaScriptStringEncode(user);
            pass = HttpUtility.JavaScriptStringEncode(pass);

            // 将 Quaretia 的常见协议字符串映射到 sing-box 底层的关键字
            string singBoxType = proxyType.ToLower().Contains("socks") ? "socks" : "http";

            // 使用原本不核心的独立缓存存入方式
            string cacheDir = System.IO.Path.Combine(QiUtil.getAppRootPath(), "SingBox", "Cache");
            if (!System.IO.Directory.Exists(cacheDir))
                System.IO.Directory.CreateDirectory(cacheDir);
            // Backslashes become forward slashes because the path is pasted into a JSON string,
            // where a backslash would start an escape sequence.
            string cacheFile = System.IO.Path.Combine(cacheDir, $"dns_cache_{chatId}.db").Replace("\\", "/");

            // 提前拦截！解析真实 IP，化解各类奇葩中转站端口路由奔溃的难题
            string resolvedRemoteHost = ResolveRemoteHost(remoteHost);

            // Windows 强制代理打破层的核心应用级拦截路由
            string dnsRules = $" [\r\n                {{ \"domain\": [ \"{remoteHost}\" ], \"server\": \"local_dns\" }}\r\n            ]";

            // The DNS rule sends lookups for the remote proxy's own name to local_dns, which has
            // no detour. Every other name falls to remote_dns, whose queries travel through
            // proxy-out.
            string outboundConfig;
            // The outbound connects to the pre-resolved address, not the name; the SOCKS branch
            // uses version 5 with UDP carried over TCP.
            if (singBoxType == "socks")
            {
                // The host is pasted into JSON unescaped; user and pass are escaped above.
                outboundConfig = $@"{{
                        ""type"": ""socks"",
                        ""tag"": ""{ _sbProxyOutTag }"",
                        ""server"": ""{resolvedRemoteHost}"",
                        ""server_port"": {port},
                        ""username"": ""{user}"",
                        ""password"": ""{pass}"",
                        ""version"": ""5"",
                        ""network"": ""tcp"",
                        ""udp_over_tcp"": true,
                        ""tcp_fast_open"": true
                    }}";
            }
            else
            {
                // The HTTP outbound also sends the original hostname as the Host header, so the
                // proxy still sees the name while the TCP connection goes to the resolved address.
                outboundConfig = $@"{{
                        ""type"": ""http"",
                        ""tag"": ""{_sbProxyOutTag}"",
                        ""server"": ""{resolvedRemoteHost}"",
                        ""server_port"": {port},
                        ""username"": ""{user}"",
                        ""password"": ""{pass}"",
                        ""headers"": {{ ""Host"": [ ""{remoteHost}"" ] }},
                        ""tcp_fast_open"": true
                    }}";
            }

            // 主干配置清单：保留缓存功能 + HTTP/1.1 Host 劫持出站 + SOCKS5 出站
            string configJson = $@"{{
               ""dns"": {{
                    ""servers"": [                      
                        {{ ""tag"": ""remote_dns"", ""type"": ""udp"", ""server"": ""1.1.1.1"", ""server_port"": 53, ""detour"": ""{_sbProxyOutTag}"" }},                       
                        {{ ""tag"": ""local_dns"", ""type"": ""tcp"", ""server"": ""223.5.5.5"", ""server_port"": 53 }}
                    ],
                    ""cache_capacity"": 1024,
                    ""rules"": {dnsRules},
                    ""final"": ""remote_dns"",
                    ""strategy"": ""prefer_ipv4""
                }},               
                ""inbounds"": [
                    {{
                        ""type"": ""http"",
                        ""listen"": ""127.0.0.1"",
                        ""listen_port"": {localPort},
                        ""sniff"": false
                    }}
                ],
                ""outbounds"": [
                    {outboundConfig},
                    {{ ""type"": ""direct"", ""tag"": ""direct"" }}
                ],
                ""route"": {{
                    ""rules"": [
                        {{ ""port"": 443, ""network"": ""tcp"", ""outbound"": ""{_sbProxyOutTag}"" }}
                    ],
                    ""default_domain_resolver"": ""remote_dns"",
                    ""final"": ""{_sbProxyOutTag}""
                }},
                ""experimental"": {{
                    ""cache_file"": {{ ""enabled"": true, ""path"": ""{cacheFile}"" }}
                }}
            }}";

            // 写入到配置根目录下的绝对路径中，不再依赖底层启动时的 Current Working Directory
            string configDir = System.IO.Path.Combine(QiUtil.getAppRootPath(), "SingBox", "Config");
            // The finished config exposes an HTTP inbound on loopback at localPort and sends
            // traffic to proxy-out both by the port-443 rule and by the route's final outbound.
            if (!System.IO.Directory.Exists(configDir))
                System.IO.Directory.CreateDirectory(configDir);

            // A later call for the same chat id overwrites this file.
            string configFile = System.IO.Path.Combine(configDir, $"config_{chatId}.json");
            // UTF8Encoding(false) writes no byte-order mark, so the file begins directly with the
            // opening brace.
            System.IO.File.WriteAllText(configFile, configJson, new System.Text.UTF8Encoding(false));
            return configFile;
        }

        /// <summary>
        /// 动态获取适用当前操作系统架构的 sing-box 可执行文件完整路径
        /// 目录结构: TrFiles/sing-box/{amd64|arm64|i386}/sing-box.exe
        /// </summary>
        public static string GetSingBoxPath()
        {
            // 使用 RuntimeInformation 获取真实的进程架构，
            // 避免 Environment.Is64BitOperatingSystem 在 w64on32 产生误判，
            // 且 Avalonia 默认构建跟随 CurrentPlatform 也可能将其作为 x86 编译导致获取为 i386
            Architecture processArch = RuntimeInformation.ProcessArchitecture;

            string archDir;
            // Known architectures map straight to a folder; any other reports amd64 on a 64-bit OS
            // and i386 otherwise.
            switch (processArch)
            {
                case Architecture.Arm64:
                    archDir = "arm64";
                    break;
                case Architecture.X64:
                    archDir = "amd64";
                    break;
                case Architecture.X86:
                    archDir = "i386";
                    break;
                default:
                    archDir = Environment.Is64BitOperatingSystem ? "amd64" : "i386";
                    break;
            }

            string primaryPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrFiles", "sing-box", archDir, "sing-box.exe");

            // 降级兜底：ARM64 设备由于早期构建或兼容性，允许自动回退到 AMD64 文件（支持 Windows 原生模拟运行）
            if (!System.IO.File.Exists(primaryPath) && archDir == "arm64")
            {
                // This fallback applies only to arm64. If neither file exists, the primary path is
                // returned anyway, so the caller has to check that it exists.
                string fallbackPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrFiles", "sing-box", "amd64", "sing-box.exe");
                if (System.IO.File.Exists(fallbackPath))
                {
                    return fallbackPath;
                }
            }

            return primaryPath;
        }

        /// <summary>
        /// 清理系统残留的所有 sing-box 进程和配置文件
        /// </summary>
        public static void CleanAllSingBox()
        {
            try
            {
                // 强杀系统内所有的 sing-box 实例
                Process[] processes = Process.GetProcessesByName("sing-box");
                foreach (var p in processes)
                {
                    // Every process on the machine named sing-box is killed, each given up to two
                    // seconds to exit. Errors are ignored per process and each handle is always
                    // disposed.
                    try { p.Kill(); p.WaitForExit(2000); } catch (Exception) { } finally { p.Dispose(); }
                }

                // 删除配置目录下的残留配置文件
                string configDir = System.IO.Path.Combine(QiUtil.getAppRootPath(), "SingBox", "Config");
                if (System.IO.Directory.Exists(configDir))
                {
                    // Only config_*.json files are deleted; the dns_cache files in the Cache
                    // folder are left in place.
                    foreach (string file in System.IO.Directory.GetFiles(configDir, "config_*.json"))
                    {
                        try { System.IO.File.Delete(file); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-process and per-file handlers are logged, not thrown.
                QiLog.error(ex, "全局清理 sing-box 失败");
            }
        }
    }
}
