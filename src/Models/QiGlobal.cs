/*
 * Fixed names used across the app: the root, JSON, language, log, web cache and runtime folders;
 * the two SQLite database files; the JSON files for the current user, remembered login and
 * platform; a key string; and the cap on chats per group.
 */
namespace RalmeRo.Models
{
    /// <summary>
    /// 全局常量
    /// </summary>
    internal class QiGlobal
    {
        public const string ROOTPATH = "RalmeRo";
        public const string JSONDIR = "Jsons";
        public const string LANGDIR = "Langs";
        public const string LOGDIR = "Logs";
        public const string WEBCACHEDIR = "WebCache";
        public const string WEBVIEW2RUNTIME = "Webview2Runtime";
        public const string SQLITEDBNAME = "ralmero.db";
        public const string COMMENTDBNAME = "comment.db";
        public const string CURRUSERJSON = "curruser.json";
        public const string CURRREMINDJSON = "remind.json";
        public const string PLATFORMJSON = "platform.json";
        public const string AES_KEY = "RalmeRo@Remind#2025";
        /// <summary>
        /// 每组最多的聊天数
        /// </summary>
        public const int MAX_CHAT_NUM = 20;
    }
}
