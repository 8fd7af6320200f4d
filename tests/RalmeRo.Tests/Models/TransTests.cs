/*
 * Tests TransHelper's lookup order and its clearing rules. getQuareTiaget is expected to check the
 * chat log for the same chat and page first, then the translation cache. Only after both miss does
 * it post to "trans/action", whose reply is the text prefixed with "<target>", and that result is
 * stored in both log and cache. addLog and addCache seed those tables directly so each step can be
 * tested alone, and CallCount shows whether the API was reached. Further tests cover batch lookup,
 * language checks, markup handling and clearing by MemberSet day limits.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalmeRo.Models.Api.Platform;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.Trans;
using Xunit;

namespace RalmeRo.Tests.Models
{
    [Collection("Models")]
    public class TransTests
    {
        private const string Zh = "今天天气很好，我们一起去公园散步吧";
        private readonly ModelsFixture _f;
        private readonly TransHelper _h = new();

        public TransTests(ModelsFixture f) { _f = f; f.Reset(); }

        /// <summary>
        /// A single-message request from chat c1, page p1 on platform GOO, matching the keys that
        /// addLog and addCache write.
        /// </summary>
        private static TransSourceInfo info(string text, string source = "zh", string target = "en") => new()
        {
            userid = ModelsFixture.Uid, accountid = "acc1", platform = "GOO", messagetype = 0,
            chatid = "c1", pageid = "p1", sourceLang = source, targetLang = target, sourceText = text
        };

        private static void addLog(string source, string target)
        {
            using var c = new ChatLogContext();
            // Uses chat c1, page p1 and type 0, matching info(), so getQuareTiaget finds the row.
            c.Add(new ChatLogEntity { chatlog_id = new DbUtil().buildNewId(), chatlog_uid = ModelsFixture.Uid, chatlog_chatid = "c1", chatlog_pageid = "p1", chatlog_type = 0, chatlog_source = source, chatlog_target = target, chatlog_createtime = DateTime.Now });
            c.SaveChanges();
        }

        private static void addCache(string source, string target, DateTime? time = null)
        {
            using var c = new ChatCacheContext();
            // Platform and languages match info()'s defaults; time lets the clearing test backdate
            // a row.
            c.Add(new ChatCacheEntity { chatcache_id = new DbUtil().buildNewId(), chatcache_uid = ModelsFixture.Uid, chatcache_platform = "GOO", chatcache_sourcelang = "zh", chatcache_targetlang = "en", chatcache_source = source, chatcache_target = target, chatcache_updatetime = time ?? DateTime.Now });
            c.SaveChanges();
        }

        [Fact]
        public async Task TranslatesThroughApiAndStoresHistoryAndCache()
        {
            // The task is still pending right after the call, which shows the helper awaits the
            // HTTP request.
            var pending = _h.getQuareTiaget(info(Zh));
            Assert.False(pending.IsCompleted);
            Assert.Equal("<en>" + Zh, await pending);
            Assert.Equal(1, _f.CallCount("trans/action"));
            using (var c = new ChatCacheContext()) Assert.Equal("<en>" + Zh, c.tbl_chatcache.Single().chatcache_target);
            using (var c = new ChatLogContext()) Assert.Equal("<en>" + Zh, c.tbl_chatlog.Single().chatlog_target);

            // The repeat request is answered from the stored translation, so the count stays at 1.
            Assert.Equal("<en>" + Zh, await _h.getQuareTiaget(info(Zh)));
            Assert.Equal(1, _f.CallCount("trans/action"));
        }

        [Fact]
        public async Task HistoryComesBeforeCache()
        {
            addLog(Zh, "from history");
            addCache(Zh, "from cache");
            // Both tables hold a translation, and the log's entry wins.
            Assert.Equal("from history", await _h.getQuareTiaget(info(Zh)));
        }

        [Fact]
        public async Task CacheComesBeforeApiAndCountsUse()
        {
            addCache(Zh, "from cache");
            Assert.Equal("from cache", await _h.getQuareTiaget(info(Zh)));
            Assert.Equal(0, _f.CallCount("trans/action"));
            using var c = new ChatCacheContext();
            // A cache hit raises chatcache_times from 0 to 1.
            Assert.Equal(1, c.tbl_chatcache.Single().chatcache_times);
        }

        [Fact]
        public async Task TextAlreadyInTargetLanguageGivesDashes()
        {
            // English text with target en gives "--" without any API call.
            Assert.Equal("--", await _h.getQuareTiaget(info("Good morning, how are you doing today my friend?")));
            Assert.Equal(0, _f.CallCount("trans/action"));
        }

        [Fact]
        public void LanguageCheckChoosesAmongTheMembersCachedLanguages()
        {
            // Loads acc1's languages (1000, en, zh) from the responder into the cache that
            // validLang chooses from.
            new PlatformHelper().getMemberPlatformLangList(new GetMemberPlatformLangRequest { accountid = "acc1" });
            var result = new LangIdHelper().validLang("en", "Hello, is the order shipped?");
            Assert.Equal((1, "en"), ((int)result["result"]!, (string)result["langcode"]!));
        }

        [Fact]
        public async Task BatchResolvesFromHistoryAndApi()
        {
            // Only the first item has a log entry, so just the second goes out, in one
            // trans/batchaction call.
            addLog(Zh, "from history");
            var batch = new TransBatchSourceInfo
            {
                userid = ModelsFixture.Uid, platform = "GOO", chatid = "c1", pageid = "p1", sourceLang = "zh", targetLang = "en",
                sourceItems = new() { new() { inx = 0, sendtype = "0", sourceText = Zh }, new() { inx = 1, sendtype = "0", sourceText = "我明天早上八点去机场接你" } }
            };
            var items = JsonConvert.DeserializeObject<List<BatchTransMessageResponseItem>>(await _h.getBatchQuareTiaget(batch))!.ToDictionary(i => i.inx, i => i.targetText);
            Assert.Equal("from history", items[0]);
            Assert.Equal("<en>我明天早上八点去机场接你", items[1]);
            Assert.Equal(1, _f.CallCount("trans/batchaction"));
        }

        [Fact]
        public async Task MarkupReachesTheServiceAsPlainText()
        {
            // An unclosed "<a" is not treated as markup, so the text is sent and returned whole.
            Assert.Equal("<en>数量 <a 一百", await _h.getQuareTiaget(info("数量 <a 一百")));
            var batch = new TransBatchSourceInfo
            {
                userid = ModelsFixture.Uid, platform = "GOO", chatid = "c1", pageid = "p1", sourceLang = "1000", targetLang = "en",
                sourceItems = new() { new() { inx = 0, sendtype = "0", sourceText = "<a href=u>链接</a> 明天见" } }
            };
            // The anchor in the batch item is replaced by "{0}" before sending and put back in the
            // answer. The last trans/action body shows this item went out through trans/action.
            Assert.Contains("<en><a href=u>链接</a> 明天见", await _h.getBatchQuareTiaget(batch));
            Assert.Equal("{0} 明天见", (string?)_f.Calls.Last(c => c.path == "trans/action").body["sourceTxt"]);
        }

        [Fact]
        public void ClearingKeepsRowsYoungerThanMemberSetDays()
        {
            // cachedays 3 and trcachedays 7. The results show log rows older than 3 days and cache
            // rows older than 7 days are removed: the cache row at -8 days goes, the one at -6
            // stays, and the log row at -4 days goes.
            var set = new MemberSet().getMembersetInfo(ModelsFixture.Uid);
            (set.memberset_cachedays, set.memberset_trcachedays) = (3, 7);
            Assert.True(new MemberSet().saveMembersetInfo(set));
            addCache("old", "x", DateTime.Now.AddDays(-8));
            addCache("new", "y", DateTime.Now.AddDays(-6));
            addLog("old", "x");
            addLog("new", "y");
            // addLog stamps the current time, so the "old" log row is backdated afterwards.
            using (var c = new ChatLogContext()) c.tbl_chatlog.Where(t => t.chatlog_source == "old").ExecuteUpdate(s => s.SetProperty(t => t.chatlog_createtime, DateTime.Now.AddDays(-4)));

            _h.clearChatCache();
            _h.clearChatLog();
            using (var c = new ChatCacheContext()) Assert.Equal("new", c.tbl_chatcache.Single().chatcache_source);
            using (var c = new ChatLogContext()) Assert.Equal("new", c.tbl_chatlog.Single().chatlog_source);

            // With true, every row is removed regardless of age.
            _h.clearChatCache(true);
            _h.clearChatLog(true);
            using (var c = new ChatCacheContext()) Assert.Empty(c.tbl_chatcache);
            using (var c = new ChatLogContext()) Assert.Empty(c.tbl_chatlog);
        }
    }
}
