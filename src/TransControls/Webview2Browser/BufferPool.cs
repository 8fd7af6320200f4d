/*
 * Thin wrapper over the shared byte ArrayPool. Return skips null, so callers can pass a buffer
 * that was never rented.
 */
using System.Buffers;

namespace RalmeRo.TransControls.Webview2Browser;

public static class BufferPool
{
    public static byte[] Rent(int size)
    {
        return ArrayPool<byte>.Shared.Rent(size);
    }
    public static void Return(byte[]? buffer)
    {
        if (buffer != null)
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }
}
