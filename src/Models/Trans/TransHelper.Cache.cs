/*
 * Looks up cached translations in tbl_chatcache. All five fields must match: user, platform,
 * source language, target language and the exact source text. The newest row by id is used, and
 * its hit count is incremented and saved in the same context. A miss or any error returns an empty
 * string, and errors are logged as warnings.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Context;

namespace RalmeRo.Models.Trans
{
    public partial class TransHelper
    {
        /// <summary>
        /// 缓存查询：同一用户、平台、语言对与原文的最新译文；命中时使用次数加一。没有则返回空串。
        /// </summary>
        private string getCacheTarget(string userId, string platform, string sourceLang, string targetLang, string sourceText)
        {
            try
            {
                using (ChatCacheContext ctx = new ChatCacheContext())
                {
                    // If duplicate rows match, the highest chatcache_id wins.
                    var e = ctx.tbl_chatcache.Where(t =>
                        t.chatcache_uid == userId &&
                        t.chatcache_platform == platform &&
                        t.chatcache_sourcelang == sourceLang &&
                        t.chatcache_targetlang == targetLang &&
                        t.chatcache_source == sourceText).OrderByDescending(t => t.chatcache_id).FirstOrDefault();
                    if (e == null) return string.Empty;

                    // The count is changed on the tracked entity, so SaveChanges writes only this
                    // row.
                    e.chatcache_times = e.chatcache_times + 1;
                    ctx.SaveChanges();
                    return e.chatcache_target;
                }
            }
            catch (Exception ex)
            {
                QiLog.warn(ex, "getCacheTarget error!");
                return string.Empty;
            }
        }
    }
}
