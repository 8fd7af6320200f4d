/*
 * Builds increasing long ids from Unix milliseconds times 1000. A static lock bumps any id that is
 * not past the last one issued.
 */
using System;

namespace RalmeRo.Models.Data
{
    /// <summary>
    /// 数据库辅助：生成按时间递增的唯一Id
    /// </summary>
    internal class DbUtil
    {
        private static readonly object _lock = new object();
        private static long _lastId;

        /// <summary>
        /// 毫秒时间戳 * 1000，同一毫秒内递增，跨线程唯一
        /// </summary>
        public long buildNewId()
        {
            long id = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
            lock (_lock)
            {
                // For example, a call at 5 ms gives 5000, and a second call within that
                // millisecond gives 5001.
                if (id <= _lastId) id = _lastId + 1;
                _lastId = id;
            }
            return id;
        }
    }
}
