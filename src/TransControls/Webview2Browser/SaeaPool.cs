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

    /// <summary>
    /// The renter hands back the Completed handler it attached; an event's handlers cannot be
    /// removed without it, and a kept one would fire on the next renter's operations.
    /// </summary>
    public static void Return(SocketAsyncEventArgs e, EventHandler<SocketAsyncEventArgs> completed)
    {
        if (e == null) return;

        // Reset 以防污染
        e.AcceptSocket = null;
        // Clearing the buffer, socket and handler lets a reused instance start with no leftover
        // state from its last user.
        e.SetBuffer(null, 0, 0);
        e.Completed -= completed;

        _pool.Add(e);
    }
}
