/*
 * Caches chat scripts in a static concurrent dictionary keyed by the file code from
 * QiUtil.getRemoteScriptFileCode. loadScript fetches each of the 18 listed type and version pairs
 * from ScriptApi in turn and fills the cache. getScript only reads the cache, so it returns an
 * empty string until loadScript has stored that code.
 */
using System;
using System.Collections.Concurrent;
using RalmeRo.Models.Api.Script;

namespace RalmeRo.Models
{
    /// <summary>
    /// 聊天脚本缓存：loadScript 取回全部脚本（ScriptApi 解码后）放入缓存，getScript 从缓存读取
    /// </summary>
    internal class ScriptHelper
    {
        /// <summary>
        /// The dictionary is static and concurrent, so getScript can read safely while loadScript
        /// writes from another thread.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _scripts = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 所有脚本对应的 (chatType, chatVer)
        /// </summary>
        private static readonly (int, string)[] _scriptTypes =
        {
            (10, ""), (20, "A"), (20, "K"), (21, ""), (22, ""), (2201, ""), (23, ""), (23, "messenger"), (2301, ""),
            (24, ""), (25, ""), (26, ""), (27, ""), (31, ""), (32, ""), (37, ""), (52, ""), (93, "")
        };

        public static string getScript(int chatType, string chatVer = "")
        {
            // An empty code, or a code never loaded, gives an empty string.
            string code = QiUtil.getRemoteScriptFileCode(chatType, chatVer);
            if (!string.IsNullOrEmpty(code) && _scripts.TryGetValue(code, out string? script)) return script;
            return string.Empty;
        }

        /// <summary>
        /// 逐个取回脚本；取不到的保留原缓存
        /// </summary>
        public static void loadScript()
        {
            ScriptApi api = new ScriptApi();
            foreach (var (chatType, chatVer) in _scriptTypes)
            {
                string code = QiUtil.getRemoteScriptFileCode(chatType, chatVer);
                try
                {
                    // Each download is awaited synchronously, so loadScript blocks its caller
                    // until all 18 entries have been tried.
                    string script = api.getScriptText(code).GetAwaiter().GetResult();
                    // An empty result leaves any previously cached script for this code in place.
                    if (!string.IsNullOrEmpty(script))
                    {
                        _scripts[code] = script;
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and the loop moves on to the next entry.
                    QiLog.error(ex, "loadScript(" + code + ") error!");
                }
            }
        }
    }
}
