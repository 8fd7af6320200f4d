/*
 * Listens on a local port chosen by the system and hands each accepted connection to a new
 * HttpProxySessionV2, which forwards it through the configured SOCKS5 server. Start binds port 0
 * and reads the assigned port back into ActualLocalPort for callers to use. A background task
 * accepts connections in a loop. Stop clears _running, cancels the token and closes the listener,
 * which makes the blocked Accept throw and the loop exit.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RalmeRo.Models;

namespace RalmeRo.TransControls.Webview2Browser;

internal sealed class HttpToSocks5ProxyServerV2 : IDisposable
{
    private readonly IPAddress _listenIp;
    private readonly Socks5Config _socksCfg;

    private Socket _listenSocket;
    private CancellationTokenSource _cts;
    private volatile bool _running;

    public int ActualLocalPort { get; private set; }

    public HttpToSocks5ProxyServerV2(IPAddress listenIp, Socks5Config socksCfg)
    {
        _listenIp = listenIp ?? throw new ArgumentNullException(nameof(listenIp));
        _socksCfg = socksCfg ?? throw new ArgumentNullException(nameof(socksCfg));
    }

    public void Start()
    {
        if (_running)
            return;

        _cts = new CancellationTokenSource();

        _listenSocket = new Socket(_listenIp.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        _listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _listenSocket.Bind(new IPEndPoint(_listenIp, 0));
        // A backlog of 256 lets bursts of incoming connections queue while the loop hands them off
        // one at a time.
        _listenSocket.Listen(256);

        var ep = (IPEndPoint)_listenSocket.LocalEndPoint;
        ActualLocalPort = ep.Port;

        _running = true;

        QiLog.info(
            $"[HTTP→SOCKS5][V2] Server 启动：{_listenIp}:{ActualLocalPort}  上游：{_socksCfg}");

        // 后台线程同步 Accept
        Task.Run(() => AcceptLoop(_cts.Token));
    }

    private void AcceptLoop(CancellationToken token)
    {
        while (_running && !token.IsCancellationRequested)
        {
            Socket client = null;

            try
            {
                client = _listenSocket.Accept();
                client.NoDelay = true;

                QiLog.info($"[HTTP→SOCKS5][V2] 新连接：{client.RemoteEndPoint}");

                var session = new HttpProxySessionV2(client, _socksCfg);
                // Each session runs on its own task and is not tracked here, so Stop closes only
                // the listener and not connections already handed off.
                session.Start();
            }
            catch (ObjectDisposedException)
            {
                // 程序退出时正常
                break;
            }
            catch (SocketException sex)
            {
                // A SocketException after Stop comes from the closed listener waking Accept, so
                // the loop ends. Otherwise the error is logged and the loop pauses 30 ms before
                // accepting again.
                if (!_running)
                    break;

                QiLog.info($"[HTTP→SOCKS5][V2] Accept SocketException: {sex.SocketErrorCode} {sex.Message}");

                try { client?.Close(); } catch { }
                Thread.Sleep(30);
            }
            catch (Exception ex)
            {
                if (!_running)
                    break;

                QiLog.warn($"[HTTP→SOCKS5][V2] AcceptLoop 异常：{ex}");

                try { client?.Close(); } catch { }
                Thread.Sleep(30);
            }
        }

        QiLog.warn($"[HTTP→SOCKS5][V2] AcceptLoop 退出：{_listenIp}:{ActualLocalPort}");
    }

    public void Stop()
    {
        if (!_running)
            return;

        _running = false;

        try { _cts?.Cancel(); } catch { }

        try { _listenSocket?.Close(); } catch { }
        try { _listenSocket?.Dispose(); } catch { }

        _listenSocket = null;

        _cts?.Dispose();
        _cts = null;

        QiLog.warn($"[HTTP→SOCKS5][V2] Server 已停止：{_listenIp}:{ActualLocalPort}");
    }

    public void Dispose() => Stop();
}
