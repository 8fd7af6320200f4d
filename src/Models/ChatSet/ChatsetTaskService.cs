/*
 * Runs a background loop that, every 120 minutes, creates a ChatSetHelper, awaits its countChatset
 * and logs the outcome. StartAutoTask starts the loop once, guarded by _isRunning, and Stop
 * cancels it through the token source. Dispose cancels the loop and releases the token source and
 * the timer. The timer is created with the object and reused by each loop that is started.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalmeRo.Models.ChatSet
{
    public class ChatsetTaskService: IDisposable
    {
        /// <summary>
        /// Replaced on each StartAutoTask call. The running loop keeps its own copy and compares it
        /// with this field when it ends.
        /// </summary>
        CancellationTokenSource? _cts;
        bool _isRunning;
        
        // 每隔120分钟执行一次
        private readonly PeriodicTimer _timer = new PeriodicTimer(TimeSpan.FromMinutes(120));

        public void StartAutoTask()
        {
            if (_isRunning) return;
            // The flag is set before the loop is queued, so a second call right away returns
            // early.
            _isRunning = true;

            // The local copy lets the loop's finally block tell whether it is still the current
            // loop after a Stop and a restart.
            var cts = _cts = new CancellationTokenSource();

            _ = Task.Run(async () =>
            {
                try
                {
                    // 核心循环：WaitForNextTickAsync 会在到达下一个间隔时自动返回 true
                    // 如果被取消（cts.Cancel），则返回 false 从而退出循环
                    while (await _timer.WaitForNextTickAsync(cts.Token))
                    {
                        // The first run comes only after a full interval, and each run is awaited
                        // before the next wait, so runs never overlap.
                        await ExecuteStatisticAndSubmitAsync();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation through Stop or Dispose ends the wait with this exception,
                    // which is logged as a normal stop.
                    QiLog.info("Task is stopped via cancellation.");
                }
                catch (Exception ex)
                {
                    // 记录异常日志
                    QiLog.error(ex,$"Critical error in ChatsetTaskService loop!");
                }
                finally
                {
                    // A loop stopped and already replaced by a new start leaves the flag to the new loop.
                    if (_cts == cts) _isRunning = false;
                }
            }, _cts.Token);
        }

        async Task ExecuteStatisticAndSubmitAsync()
        {
            try
            {
                // A new helper is built on each run, so this class carries no state between runs.
                ChatSetHelper chatsetHelper = new ChatSetHelper();
                
                // 统计数量
                await chatsetHelper.countChatset();

                QiLog.info($"[自动提交成功] {DateTime.Now}");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so one failed run does not end the loop.
                QiLog.error(ex,"ExecuteStatisticAndSubmitAsync internal error!");
            }
        }

        public void Stop ()
        {
            // Clearing the flag at once lets StartAutoTask start a new loop before the old one
            // notices cancellation. The _cts check in the finally block stops the old loop from
            // clearing the new loop's flag.
            _cts?.Cancel();
            _isRunning = false;
        }

        /// <summary>
        /// Cancels the running loop first, then releases the token source and the timer.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _timer?.Dispose();
        }
    }
}
