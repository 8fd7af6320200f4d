/*
 * Immutable settings for the upstream SOCKS5 server. Null credentials become empty strings, and
 * ToString shows host, port and user but not the password.
 */
namespace RalmeRo.TransControls.Webview2Browser;

internal sealed class Socks5Config
{
    public string Host { get; }
    public int Port { get; }
    public string User { get; }
    public string Pass { get; }

    public Socks5Config(string host, int port, string user, string pass)
    {
        Host = host;
        Port = port;
        User = user ?? string.Empty;
        Pass = pass ?? string.Empty;
    }

    public override string ToString() => $"{Host}:{Port} ({User})";
}
