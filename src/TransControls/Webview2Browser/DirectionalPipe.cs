/*
 * Forwards bytes to one socket through a ring buffer, so callers can queue data without waiting on
 * the network. EnqueueSend copies into the buffer under _lock and starts a send if none is in
 * flight. Each completion consumes what was sent and starts the next contiguous chunk until the
 * buffer drains, so only one SendAsync runs at a time on the single _sendArgs. A one-second timer
 * treats a send that runs past the timeout as fatal. Fatal and Dispose both mark the pipe closed
 * and release the timer, the args and the buffer, but only Fatal calls onFatal.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using RalmeRo.Models;

namespace RalmeRo.TransControls.Webview2Browser;

internal class DirectionalPipe : IDisposable
{
    private readonly Socket _socket;
    private readonly RingBuffer _buffer;
    private readonly SocketAsyncEventArgs _sendArgs;
    private readonly Action _onFatal;

    private bool _sending;
    private bool _closed;

    // 发送超时相关
    private readonly TimeSpan _sendTimeout;
    private DateTime _lastSendStartUtc;
    private readonly Timer _timeoutTimer;

    public int BufferFree => _buffer.Free;
    public int BufferCount => _buffer.Count;

    private readonly object _lock = new object();

    public DirectionalPipe(Socket socket, int bufferSize, Action onFatal, TimeSpan? sendTimeout = null)
    {
        _socket = socket ?? throw new ArgumentNullException(nameof(socket));
        _buffer = new RingBuffer(bufferSize);
        _onFatal = onFatal ?? throw new ArgumentNullException(nameof(onFatal));
        _sendTimeout = sendTimeout ?? TimeSpan.FromSeconds(5);

        _sendArgs = new SocketAsyncEventArgs();
        _sendArgs.Completed += Send_Completed;

        // 启动一个周期性线程，检查发送是否超时
        _timeoutTimer = new Timer(CheckTimeout, null, 1000, 1000);
        // 每1秒检查一次，防止永久挂死
    }

    /// <summary>
    /// 外部写入要转发的数据（线程安全）
    /// </summary>
    public int EnqueueSend(byte[] data, int offset, int length)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));
        // Returns how many bytes were taken, which can be less than length when the buffer is
        // nearly full, and the caller keeps the rest. A non-positive length or a closed pipe takes
        // nothing.
        if (length <= 0) return 0;

        if (_closed) return 0;

        int written;
        lock (_lock)
        {
            // _closed is checked again under the lock because another thread can close the pipe
            // between the unlocked check and taking the lock.
            if (_closed) return 0;
            written = _buffer.Write(data.AsSpan(offset, length));
            if (!_sending && _buffer.Count > 0)
                StartSendLocked();
        }

        return written;
    }

    private void StartSendLocked()
    {
        if (_closed)
        {
            return;
        }

        // Peek returns only the bytes up to the end of the array, so wrapped data goes out in two
        // sends. For example, with capacity 8, read index 6 and count 4, the first send carries 2
        // bytes and the next carries the 2 at the start.
        var seg = _buffer.Peek();
        if (seg.Count <= 0)
        {
            _sending = false;
            return;
        }

        _sending = true;
        _lastSendStartUtc = DateTime.UtcNow; // 记录发送开始时间

        _sendArgs.SetBuffer(seg.Array, seg.Offset, seg.Count);

        bool pending;
        try
        {
            pending = _socket.SendAsync(_sendArgs);
        }
        catch (SocketException)
        {
            _sending = false;
            Fatal();
            return;
        }
        catch (ObjectDisposedException)
        {
            _sending = false;
            Fatal();
            return;
        }

        // A synchronous completion does not raise Completed, so the result is processed here.
        // ProcessSend takes _lock again, which works because Monitor locks are reentrant for the
        // thread already holding it.
        if (!pending)
        {
            // 同步完成
            ProcessSend(_sendArgs);
        }
    }

    private void Send_Completed(object sender, SocketAsyncEventArgs e)
    {
        ProcessSend(e);
    }

    private void ProcessSend(SocketAsyncEventArgs e)
    {
        lock (_lock)
        {
            if (_closed)
            {
                return;
            }

            if (e.SocketError != SocketError.Success || e.BytesTransferred <= 0)
            {
                _sending = false;
                Fatal();
                return;
            }

            // Only the bytes the socket accepted are consumed; after a partial send the rest stays
            // at the head of the buffer for the next send.
            _buffer.Consume(e.BytesTransferred);

            if (_buffer.Count > 0)
            {
                StartSendLocked();
            }
            else
            {
                _sending = false;
            }
        }
    }

    /// <summary>
    /// 定时检查：如果当前发送已经超时，视为网络卡死，直接关闭会话
    /// </summary>
    private void CheckTimeout(object state)
    {
        if (_closed) return;

        lock (_lock)
        {
            if (_closed || !_sending)
                return;

            // _lastSendStartUtc is reset for every chunk, so the timeout limits one send operation
            // rather than the whole drain.
            TimeSpan elapsed = DateTime.UtcNow - _lastSendStartUtc;
            if (elapsed > _sendTimeout)
            {
                QiLog.warn($"[DirectionalPipe] 发送超时 {elapsed.TotalSeconds:F1}s，准备关闭。");
                // Fatal runs under the lock, as on the send paths, so releasing the buffer and the send
                // args cannot race an enqueue or a send completion on another thread.
                Fatal();
            }
        }
    }

    private void Fatal()
    {
        if (_closed) return;
        _closed = true;

        // 停止检查线程
        try { _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite); } catch {}

        try { _timeoutTimer.Dispose(); } catch {}

        try { _sendArgs.Completed -= Send_Completed; } catch { }
        try { _sendArgs.Dispose(); } catch { }

        try { _buffer.Release(); } catch { }

        try { _onFatal(); } catch { }
    }

    public void Dispose()
    {
        if (_closed)
        {
            return;
        }

        _closed = true;

        // 先关定时器
        try { _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite); } catch { }
        try { _timeoutTimer.Dispose(); } catch { }

        lock (_lock)
        {
            try { _sendArgs.Completed -= Send_Completed; } catch { }
            try { _sendArgs.Dispose(); } catch { }
            try { _buffer.Release(); } catch { }
        }
    }
}
