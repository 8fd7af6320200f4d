/*
 * Serves one browser connection as an HTTP proxy and tunnels it through an upstream SOCKS5 server.
 * Run reads the request header. For CONNECT it takes the target host and port from the request
 * line, and otherwise from the Host header. It tries the SOCKS5 connection two or three times. For
 * CONNECT it then replies 200 and relays raw bytes; for plain HTTP it forwards the first request
 * with an added Connection: close line. Two Pipe tasks then copy bytes in each direction, and once
 * either ends, Close shuts both sockets and reports the session to the optional callback.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RalmeRo.Models;
using System.Buffers;
using System.Threading;

namespace RalmeRo.TransControls.Webview2Browser;

internal sealed class HttpProxySessionV2
{
    private readonly Socket _client;
    private readonly Socks5Config _socksCfg;
    private readonly Action<HttpProxySessionV2> _onClosed;
    private Socket _remote;
    /// <summary>
    /// Set by Close; a later Close call returns without closing the sockets or invoking the
    /// callback again.
    /// </summary>
    private volatile bool _closed;

    private const int BUFFER_SIZE = 64 * 1024;

    public HttpProxySessionV2(Socket client, Socks5Config socksCfg, Action<HttpProxySessionV2> onClosed = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _client.NoDelay = true;

        _socksCfg = socksCfg ?? throw new ArgumentNullException(nameof(socksCfg));
        _onClosed = onClosed;
    }

    public void Start() => Task.Run(Run);

    private void Run()
    {
        try
        {
            // 32 KB bounds the header. A header that does not end within it is still returned as
            // the full buffer and parsed from its first line.
            byte[] buf = ArrayPool<byte>.Shared.Rent(32 * 1024);
            int headerLen = ReadHttpHeader(_client, buf);
            if (headerLen <= 0)
            {
                QiLog.warn("[V2] 首包读取失败，会话结束");
                return;
            }

            string headerStr = Encoding.ASCII.GetString(buf, 0, headerLen);
            // The request line splits on spaces into method, target and version; for example,
            // "CONNECT example.com:443 HTTP/1.1" gives three parts. A line with fewer than three
            // parts is rejected, and a CONNECT target without a colon falls back to port 443.
            var line = headerStr.Split("\r\n")[0].Split(' ');
            if (line.Length < 3)
            {
                QiLog.warn("[V2] 无效 HTTP 请求行");
                return;
            }

            string method = line[0];
            string target = line[1];
            bool isConnect = method.Equals("CONNECT", StringComparison.OrdinalIgnoreCase);

            // 解析目标
            string host;
            int port;

            if (isConnect)
            {
                var hp = target.Split(':');
                host = hp[0];
                port = hp.Length > 1 ? int.Parse(hp[1]) : 443;
            }
            else
            {
                host = ParseHostFromHeader(headerStr, out port);
                if (string.IsNullOrEmpty(host))
                {
                    QiLog.warn("[V2] Host 未找到");
                    return;
                }
            }

            QiLog.info($"[V2] 请求 {(isConnect ? "CONNECT" : method)} → {host}:{port}");

            // Hosts matched by IsCriticalHost get three connection attempts and other hosts get
            // two, with an 80 ms pause between attempts. The last error message is kept for the
            // log and the 502 page.
            int attempts = IsCriticalHost(host) ? 3 : 2;
            Socket remote = null;
            string lastError = "";

            for (int i = 1; i <= attempts; i++)
            {
                try
                {
                    QiLog.info($"[V2] 尝试与 SOCKS 建立隧道 {i}/{attempts}");
                    remote = Socks5ConnectorV2.Connect(_socksCfg, host, port, 5000);
                    QiLog.info($"[V2] SOCKS5 连接成功");
                    break;
                }
                catch (Exception ex)
                {
                    lastError = ex.Message;
                    QiLog.warn($"[V2] SOCKS5 失败：{lastError}");
                    if (i < attempts)
                        Thread.Sleep(80);
                }
            }

            if (remote == null)
            {
                QiLog.warn($"[V2] 多次 SOCKS5 失败：{lastError}");
                // Only CONNECT clients get a 502 page; a plain HTTP client just sees its
                // connection closed by Close.
                if (isConnect)
                    SendHttpError(_client, "502 Bad Gateway", lastError);
                return;
            }

            _remote = remote;
            _remote.NoDelay = true;

            // CONNECT → 返回 200
            if (isConnect)
            {
                // After this reply the client's tunnelled bytes follow, and the pipes relay them
                // untouched.
                byte[] connOk = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                _client.Send(connOk);
                ArrayPool<byte>.Shared.Return(buf);
            }
            else
            {
                // 普通 HTTP：首包转发, with "Connection: close" after the request line so the server
                // ends the connection after its answer and the browser sends its next request (perhaps
                // for another host) on a new session, which parses it.
                int lineEnd = headerStr.IndexOf("\r\n") + 2;
                _remote.Send(buf, 0, lineEnd, SocketFlags.None);
                _remote.Send(Encoding.ASCII.GetBytes("Connection: close\r\n"));
                _remote.Send(buf, lineEnd, headerLen - lineEnd, SocketFlags.None);
                ArrayPool<byte>.Shared.Return(buf);
            }

            // 双向流
            Task t1 = Task.Run(() => Pipe(_client, _remote, "[C→R]"));
            Task t2 = Task.Run(() => Pipe(_remote, _client, "[R→C]"));

            // Returning as soon as either direction ends lets the finally block close both
            // sockets. Closing them makes the other pipe's blocked Receive or Send throw, which
            // ends that pipe.
            Task.WaitAny(t1, t2);
        }
        catch (Exception ex)
        {
            QiLog.warn("[V2] 会话异常：" + ex);
        }
        finally
        {
            Close();
        }
    }

    #region 辅助方法

    private static int ReadHttpHeader(Socket client, byte[] buffer)
    {
        int total = 0;

        while (total < buffer.Length)
        {
            int ret;
            try
            {
                // Reads until the blank line that ends the header appears, the buffer fills, or
                // the peer closes. An error or a closed peer returns 0, which Run treats as
                // failure.
                ret = client.Receive(buffer, total, buffer.Length - total, SocketFlags.None);
            }
            catch
            {
                return 0;
            }

            if (ret <= 0)
                return 0;

            total += ret;

            // 检查是否找到 \r\n\r\n; a body that arrived in the same receive stays in the
            // buffer behind it and is forwarded with the header.
            if (buffer.AsSpan(0, total).IndexOf("\r\n\r\n"u8) >= 0)
                break;
        }

        return total;
    }

    private static string ParseHostFromHeader(string header, out int port)
    {
        port = 80;

        // Takes the first Host line that parses. "Host: example.com:8080" gives host example.com
        // and port 8080, while "Host: example.com" keeps the default 80. A value with more colons
        // or a non-numeric port is skipped and the search continues.
        foreach (var h in header.Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
        {
            if (h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
            {
                var val = h.Substring(5).Trim();
                var parts = val.Split(':');
                if (parts.Length == 1)
                    return parts[0];
                if (parts.Length == 2 && int.TryParse(parts[1], out int p))
                {
                    port = p;
                    return parts[0];
                }
            }
        }

        return "";
    }

    private static bool IsCriticalHost(string h)
    {
        if (string.IsNullOrEmpty(h)) return false;
        // Matching is by substring on the lowercased host, so subdomains and any host containing
        // one of the listed names count.
        h = h.ToLowerInvariant();

        return h.Contains("web.telegram.org")
            || h.Contains("whatsapp.com")
            || h.Contains("tiktokv.com")
            || h.Contains("tiktok.com")
            || h.Contains("instagram.com")
            || h.Contains("facebook.com")
            || h.Contains("googleapis.com")
            || h.Contains("gstatic.com")
            || h.Contains("storage.googleapis.com");
    }

    private static void Pipe(Socket from, Socket to, string tag)
    {
        var buf = ArrayPool<byte>.Shared.Rent(BUFFER_SIZE);

        try
        {
            while (true)
            {
                // Each chunk is written in full before the next read; the inner loop is needed
                // because Send may accept fewer bytes than asked. A zero-byte read means the peer
                // closed its side.
                int ret = from.Receive(buf, 0, buf.Length, SocketFlags.None);
                if (ret <= 0)
                    break;

                int send = 0;
                while (send < ret)
                {
                    int n = to.Send(buf, send, ret - send, SocketFlags.None);
                    if (n <= 0)
                        return;
                    send += n;
                }
            }
        }
        catch
        {
            // 网络断开或对端关闭
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buf);
        }
    }

    private void SendHttpError(Socket client, string status, string message)
    {
        try
        {
            // The message is HTML-encoded, and Content-Length is the UTF-8 byte count of the body,
            // matching how the whole response is encoded when sent.
            string html = $"<html><body><h1>{status}</h1><p>{WebUtility.HtmlEncode(message)}</p></body></html>";
            string resp =
                "HTTP/1.1 " + status + "\r\n" +
                "Content-Type: text/html; charset=utf-8\r\n" +
                $"Content-Length: {Encoding.UTF8.GetByteCount(html)}\r\n\r\n" +
                html;

            client.Send(Encoding.UTF8.GetBytes(resp));
        }
        catch { }
        finally
        {
            try { client.Shutdown(SocketShutdown.Both); } catch { }
            try { client.Close(); } catch { }
        }
    }

    private void Close()
    {
        if (_closed) return;
        _closed = true;

        try { _client.Close(); } catch { }
        try { _remote?.Close(); } catch { }

        _onClosed?.Invoke(this);
    }

    #endregion
}
