/*
 * Holds bytes in a fixed-size circular array taken from BufferPool, tracking a read index, a write
 * index and a count. Write copies as much as fits and splits at the array end. Peek returns the
 * contiguous readable run without consuming it, and Consume advances the read index. The class has
 * no locking of its own.
 */
using System;
using System.Buffers;

namespace RalmeRo.TransControls.Webview2Browser;

internal class RingBuffer
{
    private readonly byte[] _buffer;
    private readonly int _capacity;
    private int _read;
    private int _write;
    private int _count;

    public int Count => _count;
    public int Free => _capacity - _count;

    public RingBuffer(int capacity)
    {
        _capacity = capacity;
        _buffer = BufferPool.Rent(capacity); // 从池中取
    }

    /// <summary>
    /// 从 src 写入最多 Free 个字节
    /// </summary>
    public int Write(ReadOnlySpan<byte> src)
    {
        int space = Math.Min(src.Length, Free);
        if (space == 0)
            return 0;

        // For example, with capacity 8, write index 6 and 5 bytes free, writing 5 bytes puts 2 at
        // indexes 6–7 and wraps 3 to 0–2, leaving the write index at 3.
        int first = Math.Min(space, _capacity - _write);
        src.Slice(0, first).CopyTo(_buffer.AsSpan(_write));

        int second = space - first;
        if (second > 0)
            src.Slice(first, second).CopyTo(_buffer.AsSpan(0));

        _write = (_write + space) % _capacity;
        _count += space;
        return space;
    }

    /// <summary>
    /// 取出一段连续可读的字节(不消费)
    /// </summary>
    public ArraySegment<byte> Peek()
    {
        if (_count == 0)
            return default;

        int inRing = Math.Min(_count, _capacity - _read);
        return new ArraySegment<byte>(_buffer, _read, inRing);
    }

    /// <summary>
    /// 消费 data already written to socket
    /// </summary>
    public void Consume(int length)
    {
        if (length <= 0)
            return;
        if (length > _count)
            length = _count;

        _read = (_read + length) % _capacity;
        _count -= length;
    }

    public void Clear()
    {
        _read = _write = _count = 0;
    }

    public void Release()
    {
        BufferPool.Return(_buffer);
    }
}
