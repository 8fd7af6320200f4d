/*
 * Exercises ChatSetHelper's group and chat storage against the shared ModelsFixture, whose Reset
 * runs before every test so each one starts with no groups, chats or notes. Tests pick a group by
 * index through getChatsetGroupList, add chats through addObj, and read them back through the
 * list, info and count methods. Some tests also reach CommentHelper or inspect the HTTP calls
 * recorded by the fixture. Because all of this shares one database and one call log, the class
 * joins the non-parallel "Models" collection.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models;
using RalmeRo.Models.ChatSet;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Data.Context;
using Xunit;

namespace RalmeRo.Tests.Models
{
    /// <summary>
    /// All "Models" classes share one ModelsFixture, and that collection disables parallelization,
    /// so one test's Reset cannot wipe tables while another test is using them.
    /// </summary>
    [Collection("Models")]
    public class ChatSetTests
    {
        private readonly ModelsFixture _f;
        private readonly ChatSetHelper _h = new();

        /// <summary>
        /// xUnit builds a new instance for every test, so Reset runs before each one; without it,
        /// chats left by earlier tests would change the counts and titles asserted below.
        /// </summary>
        public ChatSetTests(ModelsFixture f) { _f = f; f.Reset(); }

        /// <summary>
        /// Parses the string id of the inx-th group into a long; calling the list here also creates
        /// the default groups when the table is empty. For example, group(1) returns the second
        /// default group's id.
        /// </summary>
        private long group(int inx) => long.Parse(_h.getChatsetGroupList().items[inx].chatsetgroup_id);

        /// <summary>
        /// Builds a request to add num chats of one type to a group. Platform carries "acc1", which
        /// is read back as chatset_accountid, while chatset_platform comes back as "GOO".
        /// </summary>
        private ChatSetAddObj addObj(long groupId, int num, string type = "whatsapp") => new()
        {
            GroupId = groupId, AddNum = num, ChatType = type, Platform = "acc1",
            SelfLang = "zh", TargetLang = "en", SelfColor = "#FF0000", TargetColor = "#0000FF"
        };

        [Fact]
        public void GroupListMakesNineDefaultGroupsOnce()
        {
            // The list is called twice, and the ids must match, which shows the nine defaults are
            // created once and not added again on the second call.
            var first = _h.getChatsetGroupList();
            var second = _h.getChatsetGroupList();
            Assert.True(second.success);
            Assert.Equal(9, second.items.Count);
            Assert.Equal(first.items.Select(g => g.chatsetgroup_id), second.items.Select(g => g.chatsetgroup_id));
            Assert.Equal("分组_01", second.items[0].chatsetgroup_title);
            // The option text pads the group number to two digits and shows used/maximum chats
            // with a trailing space; the ninth group is empty, so it reads 0.
            Assert.Equal($"09:分组_09 (0/{QiGlobal.MAX_CHAT_NUM}) ", _h.getGroupComboOptions(true)[8].Text);
        }

        [Fact]
        public void AddChatsGivesDefaultTitlesAndPlatform()
        {
            long g = group(0);
            Assert.True(_h.saveChatSetInfo(addObj(g, 2)).result);
            var chats = _h.getGroupChatsetList(g);
            // Default titles come from the chat type, written "WhatsApp", and are numbered with
            // three digits starting at 001.
            Assert.Equal(new[] { "WhatsApp_001", "WhatsApp_002" }, chats.Select(c => c.chatset_title));
            var info = _h.getChatSetInfo(chats[0].chatset_id).info;
            Assert.Equal("GOO", info.chatset_platform);
            Assert.Equal("acc1", info.chatset_accountid);
            Assert.Equal(2, _h.getGroupChatsetNums(g));
        }

        [Fact]
        public void AddChatsRefusedPastMaxPerGroup()
        {
            long g = group(1);
            // Fills the group to one below the limit, so adding 2 would reach MAX_CHAT_NUM + 1 and
            // is refused as a whole. The unchanged count shows nothing partial was stored, and
            // adding 1 then reaches the limit exactly and succeeds.
            Assert.True(_h.saveChatSetInfo(addObj(g, QiGlobal.MAX_CHAT_NUM - 1)).result);
            var res = _h.saveChatSetInfo(addObj(g, 2));
            Assert.False(res.result);
            Assert.Contains(QiGlobal.MAX_CHAT_NUM.ToString(), res.message);
            Assert.Equal(QiGlobal.MAX_CHAT_NUM - 1, _h.getGroupChatsetNums(g));
            Assert.True(_h.saveChatSetInfo(addObj(g, 1)).result);
        }

        [Fact]
        public void ChatSettingsAreStoredAndRead()
        {
            long g = group(0), g2 = group(1);
            _h.saveChatSetInfo(addObj(g, 1, "telegram_k"));
            string id = _h.getGroupChatsetList(g)[0].chatset_id;
            long lid = long.Parse(id);

            // Each call below writes a different part of the same chat; the combined reads at the
            // end check that no call overwrote another's fields.
            Assert.True(_h.saveChatSetLangInfo(new ChatSetLangObj { chatset_id = id, chatset_title = "客户A", chatset_selflang = "en", chatset_selfcolor = "#111111", chatset_targetlang = "ja", chatset_targetcolor = "#222222" }).success);
            Assert.True(_h.saveChatSetProxyInfo(new ChatSetProxyObj { chatset_id = id, chatset_isproxy = true, chatset_proxytype = "socks5", chatset_proxyhost = "127.0.0.1", chatset_proxyport = "1080" }).success);
            // Read back as chatset_isopen false, so this switch is stored in that field.
            _h.setTransOpen(lid, false);
            _h.setGroupOpen(lid, true);
            _h.setCommentOpen(lid, true);
            _h.setAccountId(lid, "acc9");
            // Moves the chat from group g to g2; afterwards its change-group choices must leave
            // out g2, the group it now belongs to.
            Assert.True(_h.saveChatSetChgGroupInfo(id, g2.ToString()).result);

            var info = _h.getChatSetInfo(id).info;
            Assert.Equal(("客户A", "en", "ja", "#222222"), (info.chatset_title, info.chatset_selflang, info.chatset_targetlang, info.chatset_targetcolor));
            Assert.Equal((true, "socks5", "1080"), (info.chatset_isproxy, info.chatset_proxytype, info.chatset_proxyport));
            Assert.Equal((false, true, true, "acc9"), (info.chatset_isopen, info.chatset_isgrouptrans, info.chatset_iscomment, info.chatset_accountid));
            Assert.Equal(g2.ToString(), info.chatset_groupid);
            Assert.DoesNotContain(_h.getChatSetChgGroupStore(id).groupstore, i => i.value == g2.ToString());

            Assert.True(_h.setChatSetTitle(lid, "客户B"));
            Assert.Equal("客户B", _h.getChatSetTitle(lid));
            // After deletion, getChatSetInfo reports failure instead of returning an empty info.
            Assert.True(_h.delChatSetInfo(id).result);
            Assert.False(_h.getChatSetInfo(id).success);
        }

        [Fact]
        public void TitleMustBeUniqueExceptForItself()
        {
            long g = group(0);
            _h.saveChatSetInfo(addObj(g, 2));
            var chats = _h.getGroupChatsetList(g);
            // The check trims spaces and ignores case, so " whatsapp_002 " clashes with chat 2
            // when checked for chat 1. The same title passes for chat 2 itself, and an empty id
            // accepts any unused title.
            Assert.False(_h.validChatsetTitle(" whatsapp_002 ", chats[0].chatset_id));
            Assert.True(_h.validChatsetTitle("WhatsApp_002", chats[1].chatset_id));
            Assert.True(_h.validChatsetTitle("WhatsApp_003", ""));
        }

        [Fact]
        public void RenamingAChatRenamesItsNotes()
        {
            long g = group(0);
            _h.saveChatSetInfo(addObj(g, 2));
            var chats = _h.getGroupChatsetList(g);
            var comments = new CommentHelper();
            // Adds one note per chat with comment_chatset set to the chat id, so the search
            // results below can be keyed by chat.
            foreach (var c in chats)
                Assert.True(comments.saveCommentInfo(ModelsFixture.Uid, new CommentSearchItem { comment_chatset = c.chatset_id, comment_usercode = "u1", comment_name = "Tom" }));

            var baseObj = new ChatSetBaseObj { chatset_id = chats[0].chatset_id, chatset_groupid = g, chatset_type = "whatsapp", chatset_title = "新名字" };
            // The rename must also update comment_chatsetname on this chat's notes only; the other
            // chat's note keeps "WhatsApp_002".
            Assert.True(_h.saveChatSetBaseInfo(baseObj).success);

            var names = comments.getSearchResult(new CommentSearchInfo { uId = ModelsFixture.Uid }).items
                .ToDictionary(i => i.comment_chatset, i => i.comment_chatsetname);
            Assert.Equal("新名字", names[chats[0].chatset_id]);
            Assert.Equal("WhatsApp_002", names[chats[1].chatset_id]);
        }

        [Fact]
        public async Task CountChatsetPostsCountsPerType()
        {
            long g = group(0);
            _h.saveChatSetInfo(addObj(g, 2));
            _h.saveChatSetInfo(addObj(g, 1, "line"));
            // The custom web chat in the same group must not show up in the counts, which hold
            // only "whatsapp" and "line".
            _h.addChatWebInfo(g.ToString(), "自定义", "http://127.0.0.1/");
            await _h.countChatset();

            // Assert.Single also proves countChatset makes exactly one post to this path; the body
            // carries userid and a list of chattype/num pairs.
            var body = Assert.Single(_f.Calls, c => c.path == "chatset/countchatset").body;
            Assert.Equal(ModelsFixture.Uid, (string)body["userid"]!);
            var counts = body["list"]!.ToDictionary(i => (string)i["chattype"]!, i => (int)i["num"]!);
            Assert.Equal(new Dictionary<string, int> { ["whatsapp"] = 2, ["line"] = 1 }, counts);
        }
    }
}
