/*
 * Carries the outcome of a SOCKS5 connect attempt: Ok holds the connected socket, Fail holds an
 * error message, and Success tells which one is set.
 */
using System.Net.Sockets;

namespace RalmeRo.TransControls.Webview2Browser;

internal sealed class Socks5ConnectResult
{
    public bool Success { get; private set; }
    public Socket Socket { get; private set; }
    public string Error { get; private set; }

    public static Socks5ConnectResult Ok(Socket s)
        => new Socks5ConnectResult { Success = true, Socket = s };

    public static Socks5ConnectResult Fail(string err)
        => new Socks5ConnectResult { Success = false, Error = err };
}
