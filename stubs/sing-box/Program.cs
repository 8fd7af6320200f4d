// Stands in for sing-box as SingBoxService runs it (`sing-box run -c <config>`): reads the config
// SingBoxService.CreateConfig writes and serves its http inbound (CONNECT and plain requests) on
// listen:listen_port, forwarding every connection through the first outbound (http with Basic
// credentials, socks5 with username/password, or direct). Names are resolved through this
// machine's resolver; the DNS servers named in the config are never contacted.
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

static class Program
{
    static JsonElement _out;

    [DllImport("libc", EntryPoint = "prctl")]
    static extern int prctl(int option, string name, IntPtr a, IntPtr b, IntPtr c);

    [DllImport("libc", EntryPoint = "execv")]
    static extern int execv(string path, string?[] argv);

    static int Main(string[] args)
    {
        // The program is looked for by the name "sing-box" while the file is sing-box.exe: on Linux
        // that name comes from the first argument and the thread name, so it restarts itself once
        // (same process) with "sing-box" as first argument and names its thread the same.
        if (OperatingSystem.IsLinux())
        {
            string argv0 = File.ReadAllText("/proc/self/cmdline").Split('\0')[0];
            if (argv0 != "sing-box")
                execv("/proc/self/exe", new[] { "sing-box" }.Concat(args).Append(null).ToArray());
            prctl(15 /* PR_SET_NAME */, "sing-box", 0, 0, 0);
        }
        int ci = Array.FindIndex(args, a => a == "-c" || a == "--config");
        if (args.Length == 0 || args[0] != "run" || ci < 0 || ci + 1 >= args.Length)
        {
            Console.Error.WriteLine("usage: sing-box run -c <config.json>");
            return 1;
        }
        JsonElement cfg;
        try { cfg = JsonDocument.Parse(File.ReadAllText(args[ci + 1])).RootElement; }
        catch (Exception ex) { Console.Error.WriteLine("FATAL decode config: " + ex.Message); return 1; }
        var inbound = cfg.GetProperty("inbounds")[0];
        _out = cfg.GetProperty("outbounds")[0];
        var listen = IPAddress.Parse(inbound.GetProperty("listen").GetString()!);
        int port = inbound.GetProperty("listen_port").GetInt32();
        var listener = new TcpListener(listen, port);
        try { listener.Start(); }
        catch (Exception ex) { Console.Error.WriteLine($"FATAL start inbound/http: {ex.Message}"); return 1; }
        Console.WriteLine($"INFO inbound/http[0]: tcp server started at {listen}:{port}, outbound/{Str(_out, "type")}[{Str(_out, "tag")}]");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            _ = Task.Run(() => Serve(client));
        }
    }

    static string Str(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString()! : v.ToString()) : "";

    static async Task Serve(TcpClient client)
    {
        using var _c = client;
        try
        {
            var cs = client.GetStream();
            var (head, rest) = await ReadHead(cs);
            if (head == null) return;
            var lines = head.Split("\r\n");
            var parts = lines[0].Split(' ');
            if (parts.Length < 3) return;
            string host; int port;
            byte[] first;
            if (parts[0] == "CONNECT")
            {
                (host, port) = SplitHostPort(parts[1], 443);
                first = rest;
            }
            else
            {
                // Plain request with an absolute address: sent on as origin-form, one request per connection.
                var uri = new Uri(parts[1]);
                host = uri.Host; port = uri.Port;
                var sb = new StringBuilder($"{parts[0]} {uri.PathAndQuery} {parts[2]}\r\n");
                foreach (var l in lines.Skip(1))
                {
                    if (l.Length == 0 || l.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase)
                        || l.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase)) continue;
                    sb.Append(l).Append("\r\n");
                }
                sb.Append("Connection: close\r\n\r\n");
                first = Encoding.ASCII.GetBytes(sb.ToString()).Concat(rest).ToArray();
            }
            Console.WriteLine($"INFO inbound/http[0]: {parts[0]} {host}:{port} via outbound/{Str(_out, "type")}[{Str(_out, "tag")}]");
            using var upstream = await Dial(host, port);
            var us = upstream.GetStream();
            if (parts[0] == "CONNECT")
                await cs.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            if (first.Length > 0) await us.WriteAsync(first);
            var a = Pipe(cs, us, upstream.Client);
            var b = Pipe(us, cs, client.Client);
            await Task.WhenAll(a, b);
        }
        catch (Exception ex)
        {
            Console.WriteLine("ERROR " + ex.Message);
            try { await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")); } catch { }
        }
    }

    static async Task Pipe(NetworkStream from, NetworkStream to, Socket toSocket)
    {
        var buf = new byte[16384];
        try
        {
            int n;
            while ((n = await from.ReadAsync(buf)) > 0) await to.WriteAsync(buf.AsMemory(0, n));
        }
        catch { }
        try { toSocket.Shutdown(SocketShutdown.Send); } catch { }
    }

    static (string, int) SplitHostPort(string s, int defPort)
    {
        if (s.StartsWith("["))
        {
            int e = s.IndexOf(']');
            return (s.Substring(1, e - 1), e + 2 < s.Length ? int.Parse(s[(e + 2)..]) : defPort);
        }
        int i = s.LastIndexOf(':');
        return i < 0 ? (s, defPort) : (s[..i], int.Parse(s[(i + 1)..]));
    }

    /// <summary>Reads up to the blank line; returns the head and any bytes read past it.</summary>
    static async Task<(string?, byte[])> ReadHead(Stream s)
    {
        var ms = new MemoryStream();
        var buf = new byte[4096];
        while (ms.Length < 65536)
        {
            int n = await s.ReadAsync(buf);
            if (n <= 0) return (null, Array.Empty<byte>());
            ms.Write(buf, 0, n);
            var all = ms.ToArray();
            for (int i = 3; i < all.Length; i++)
                if (all[i - 3] == '\r' && all[i - 2] == '\n' && all[i - 1] == '\r' && all[i] == '\n')
                    return (Encoding.ASCII.GetString(all, 0, i - 3), all[(i + 1)..]);
        }
        return (null, Array.Empty<byte>());
    }

    /// <summary>Opens a connection to host:port through the first outbound.</summary>
    static async Task<TcpClient> Dial(string host, int port)
    {
        string type = Str(_out, "type");
        var tcp = new TcpClient { NoDelay = true };
        if (type == "direct")
        {
            await tcp.ConnectAsync(await Resolve(host), port);
            return tcp;
        }
        string server = Str(_out, "server");
        int serverPort = _out.GetProperty("server_port").GetInt32();
        string user = Str(_out, "username"), pass = Str(_out, "password");
        await tcp.ConnectAsync(await Resolve(server), serverPort);
        var s = tcp.GetStream();
        if (type == "http")
        {
            string hostHeader = $"{host}:{port}";
            if (_out.TryGetProperty("headers", out var hs) && hs.TryGetProperty("Host", out var hh) && hh.GetArrayLength() > 0)
                hostHeader = hh[0].GetString()!;
            var req = new StringBuilder($"CONNECT {host}:{port} HTTP/1.1\r\nHost: {hostHeader}\r\n");
            if (user.Length > 0)
                req.Append("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pass)) + "\r\n");
            req.Append("\r\n");
            await s.WriteAsync(Encoding.ASCII.GetBytes(req.ToString()));
            var (head, rest) = await ReadHead(s);
            var status = head?.Split(' ');
            if (status == null || status.Length < 2 || status[1] != "200")
                throw new IOException("http proxy refused: " + head?.Split("\r\n")[0]);
            if (rest.Length > 0) throw new IOException("http proxy sent data before the tunnel");
            return tcp;
        }
        if (type == "socks")
        {
            bool auth = user.Length > 0;
            await s.WriteAsync(auth ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
            var r = await ReadExact(s, 2);
            if (r[0] != 5 || r[1] == 0xFF) throw new IOException("socks5: no acceptable method");
            if (r[1] == 2)
            {
                var u = Encoding.UTF8.GetBytes(user); var p = Encoding.UTF8.GetBytes(pass);
                await s.WriteAsync(new byte[] { 1, (byte)u.Length }.Concat(u).Append((byte)p.Length).Concat(p).ToArray());
                var ar = await ReadExact(s, 2);
                if (ar[1] != 0) throw new IOException("socks5: authentication failed");
            }
            byte[] addr;
            if (IPAddress.TryParse(host, out var ip))
                addr = new[] { (byte)(ip.AddressFamily == AddressFamily.InterNetwork ? 1 : 4) }.Concat(ip.GetAddressBytes()).ToArray();
            else
            {
                var hb = Encoding.ASCII.GetBytes(host);
                addr = new byte[] { 3, (byte)hb.Length }.Concat(hb).ToArray();
            }
            await s.WriteAsync(new byte[] { 5, 1, 0 }.Concat(addr).Concat(new[] { (byte)(port >> 8), (byte)port }).ToArray());
            var h = await ReadExact(s, 4);
            if (h[1] != 0) throw new IOException("socks5: connect failed, rep=" + h[1]);
            int len = h[3] == 1 ? 4 : h[3] == 4 ? 16 : (await ReadExact(s, 1))[0];
            await ReadExact(s, len + 2);
            return tcp;
        }
        throw new NotSupportedException("outbound type " + type);
    }

    static async Task<IPAddress> Resolve(string host)
    {
        if (IPAddress.TryParse(host, out var ip)) return ip;
        var addrs = await Dns.GetHostAddressesAsync(host);
        return addrs.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addrs[0];
    }

    static async Task<byte[]> ReadExact(Stream s, int n)
    {
        var b = new byte[n];
        await s.ReadExactlyAsync(b);
        return b;
    }
}
