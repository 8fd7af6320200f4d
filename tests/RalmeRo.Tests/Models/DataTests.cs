/*
 * Checks the data helpers other than chat sets against the shared fixture. These cover platform
 * and language lists from the loopback responder, per-page language settings, quick replies with
 * paging, search and Excel import, notes with paging, JSON and Excel export, tags, and the script
 * cache. Reset empties the tables, cached list files and call log before each test. Request counts
 * from the fixture therefore show whether a helper read its cache or went to the API. Spreadsheets
 * are built with ModelsFixture.writeXlsx and read back through the OpenXML SDK.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using RalmeRo.Models;
using RalmeRo.Models.Api.Platform;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.FastMessage;
using RalmeRo.Models.Trans;
using Xunit;

namespace RalmeRo.Tests.Models
{
    [Collection("Models")]
    public class DataTests
    {
        /// <summary>
        /// The same uid that Reset signs in as, so rows saved by the helpers belong to the active
        /// account.
        /// </summary>
        private const string Uid = ModelsFixture.Uid;
        private readonly ModelsFixture _f;

        public DataTests(ModelsFixture f) { _f = f; f.Reset(); }

        [Fact]
        public void PlatformListIsFetchedOnceAndLanguagesGiveTheirText()
        {
            var helper = new PlatformHelper();
            // The responder lists one platform, GOO. The second getPlatformList call must come
            // from the helper's cache, so the endpoint is hit only once.
            Assert.Equal("GOO", Assert.Single(helper.getPlatformList()).platcode);
            helper.getPlatformList();
            Assert.Equal(1, _f.CallCount("platform/getmemberplatformlist"));
            // For acc1 the responder lists three languages, including code "1000" (自动); leaving
            // that code out leaves en and zh.
            Assert.Equal(2, helper.getMemberPlatformLangList(new GetMemberPlatformLangRequest { accountid = "acc1" }).items.Count(i => i.code != "1000"));

            var langs = new LangListHelper();
            // Known codes map to their text, here from the responder's list; an unknown code such
            // as "xx" comes back unchanged.
            Assert.Equal("英语", langs.getLangTxt("en"));
            Assert.Equal("xx", langs.getLangTxt("xx"));
        }

        [Fact]
        public void PageLanguagesAreKeptPerPage()
        {
            var helper = new ChatPageHelper();
            var info = new ChatPageLangInfo { uid = Uid, chatid = "1", pageid = "p1", platform = "GOO", accountid = "acc1", selflang = "zh", targetlang = "ja" };
            // Saving the same uid, chat and page twice updates one row: the read sees the second
            // targetlang, ko.
            Assert.True(helper.saveChatPageInfo(info, true));
            info.targetlang = "ko";
            Assert.True(helper.saveChatPageInfo(info, true));
            var got = helper.getInfo(Uid, "1", "p1");
            Assert.Equal(("acc1", "zh", "ko"), (got.accountid, got.selflang, got.targetlang));
            // Chat set row 1 supplies the fallback. A page with no saved row ("p2") or an empty
            // page id is expected to take that chat's account and languages.
            using (var c = new ChatsetContext()) { c.tbl_chatset.Add(new ChatsetEntity { chatset_id = 1, chatset_uid = Uid, chatset_accountid = "acc2", chatset_selflang = "zh", chatset_targetlang = "en" }); c.SaveChanges(); }
            foreach (var page in new[] { "p2", "" })
            {
                got = helper.getInfo(Uid, "1", page);
                Assert.Equal(("acc2", "zh", "en"), (got.accountid, got.selflang, got.targetlang));
            }
        }

        [Fact]
        public void QuickRepliesSavePageSearchDeleteAndOutItems()
        {
            var helper = new FastMessageHelper();
            // Five replies, with codes nh1 to nh5 and titles 你好1 to 你好5.
            for (int i = 1; i <= 5; i++)
                Assert.True(helper.saveFastInfo(new FastMessageInfo { message_uid = Uid, message_code = "nh" + i, message_title = "你好" + i, message_text = "text" + i }));
            // A title this uid already uses is rejected.
            Assert.False(helper.validFastInfo(new FastMessageInfo { message_uid = Uid, message_title = "你好1" }));

            // Five rows at 2 per page give 3 pages, and page 3 holds the single remaining row.
            var grid = helper.getGridInfo(new FastMessageGridRequest { message_uid = Uid, pagesize = 2, pageno = 3 });
            Assert.Equal((5, 3, 1), (grid.count, grid.totalpage, grid.items.Count));
            // The search matches codes regardless of case: "NH3" finds only nh3.
            Assert.Single(helper.getGridInfo(new FastMessageGridRequest { message_uid = Uid, searchkey = "NH3" }).items);

            // Deletes the first two rows of the unpaged list, leaving 3; getOutItems then lists
            // each remaining reply by its text.
            var ids = helper.getGridInfo(new FastMessageGridRequest { message_uid = Uid }).items.Select(i => i.message_id).Take(2).ToList();
            Assert.True(helper.delInfo(ids, Uid));
            Assert.Equal(3, helper.getOutItems().Count);
            Assert.All(helper.getOutItems(), o => Assert.StartsWith("text", o.Text));
        }

        [Fact]
        public void ExcelImportStopsAtFirstRowWithAnEmptyTextCell()
        {
            // The first row is a header. The ("空的", null) row has an empty text cell, so the
            // import stops there and never reads "之后", leaving only 问候.
            string path = ModelsFixture.writeXlsx(("标题", "内容"), ("问候", "您好"), ("空的", null), ("之后", "不导入"));

            var helper = new FastMessageHelper();
            Assert.True(helper.loadExcel(path, Uid));
            var item = Assert.Single(helper.getGridInfo(new FastMessageGridRequest { message_uid = Uid }).items);
            Assert.Equal(("问候", "您好"), (item.message_title, item.message_text));
        }

        [Fact]
        public void NotesSaveSearchJsonExportAndDelete()
        {
            var helper = new CommentHelper();
            for (int i = 1; i <= 3; i++)
                Assert.True(helper.saveCommentInfo(Uid, new CommentSearchItem { comment_chatset = "7", comment_usercode = "user" + i, comment_name = "名" + i, comment_phone = "1380000000" + i, comment_status = "1", comment_tags = "新客" }));
            // Reusing an existing chatset and usercode updates that note instead of adding a
            // fourth one, so the count stays at 3.
            Assert.True(helper.saveCommentInfo(Uid, new CommentSearchItem { comment_chatset = "7", comment_usercode = "user1", comment_name = "改名" }));

            // A currPage of 99 is clamped to the last page: 3 notes at 2 per page give 2 pages,
            // and page 2 holds 1 note.
            var page = helper.getSearchResult(new CommentSearchInfo { uId = Uid, isAll = true, pageSize = 2, currPage = 99 });
            Assert.Equal((2, 2, 3, 1), (page.currPage, page.countPage, page.countItems, page.items.Count));
            Assert.Single(helper.getSearchResult(new CommentSearchInfo { uId = Uid, searchKey = "名2" }).items);
            Assert.Contains("改名", helper.getCommentJson(Uid, "user1", 7));
            // A chat set with no note for this user gives an empty string rather than JSON.
            Assert.Equal("", helper.getCommentJson(Uid, "user1", 8));

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            Assert.True(helper.exportExcel(new CommentExportInfo { uId = Uid, isAll = true }, path));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                var rows = doc.WorkbookPart!.WorksheetParts.First().Worksheet.Descendants<Row>().ToList();
                // One header row plus the three notes.
                Assert.Equal(4, rows.Count);
                Assert.Contains(rows, r => r.InnerText.Contains("改名"));
            }

            // Deleting the renamed note by its id leaves 2 notes.
            var id = long.Parse(helper.getSearchResult(new CommentSearchInfo { uId = Uid, searchKey = "改名" }).items.Single().comment_id);
            Assert.True(helper.delComments(new List<long> { id }));
            Assert.Equal(2, helper.getSearchResult(new CommentSearchInfo { uId = Uid }).countItems);
        }

        [Fact]
        public void TagsStartWithDefaultsAndSplitOnBothCommas()
        {
            var helper = new CommentTagHelper();
            // With no tags saved, three defaults are returned in this order.
            Assert.Equal(new[] { "新客", "重要", "潜在" }, helper.getTagList(Uid));
            // Splits on both "," and the full-width "，", trims spaces, and drops the empty piece
            // between "，" and ",".
            Assert.True(helper.saveCommentTagInfo(Uid, "a, b，,c"));
            Assert.Equal(new[] { "a", "b", "c" }, helper.getTagList(Uid));
        }

        [Fact]
        public async Task ScriptsAreLoadedIntoTheCacheThatGetScriptTxtReadsFirst()
        {
            // Loads scripts into the static cache. The responder answers each request with "script
            // of " plus the requested code, which is how the asserted texts show which id and
            // suffix select which script.
            ScriptHelper.loadScript();
            Assert.Equal("script of WhatsApp", ScriptHelper.getScript(21));
            Assert.Equal("script of TeleGram_A", ScriptHelper.getScript(20, "A"));
            // Taken after loading, so an unchanged count after getScriptTxt proves that call read
            // the cache and made no request.
            int calls = _f.CallCount("script/getscript");
            Assert.Equal("script of Facebook_Messenger", await QiUtil.getScriptTxt(23, "messenger"));
            Assert.Equal(calls, _f.CallCount("script/getscript"));
        }
    }
}
