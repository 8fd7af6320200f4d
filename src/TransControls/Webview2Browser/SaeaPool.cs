using System.Collections.Concurrent;
using System.Net.Sockets;

namespace RalmeRo.TransControls.Webview2Browser;

public static class SaeaPool
{
    private static ConcurrentBag<SocketAsyncEventArgs> _pool
        = new ConcurrentBag<SocketAsyncEventArgs>();

    public static SocketAsyncEventArgs Rent()
    {
        if (_pool.TryTake(out var e))
            return e;

        return new SocketAsyncEventArgs();
    }

    public static void Return(SocketAsyncEventArgs e)
    {
        if (e == null) return;

        // Reset 以防污染
        e.AcceptSocket = null;
        // Clearing the buffer and socket lets a reused instance start with no leftover state from
        // its last user.
        e.SetBuffer(null, 0, 0);
        e.Completed -= null;

        _pool.Add(e);
    }
}
