/*
 * Stores per-page language settings for a chat. getInfo reads a page's own row and, when there is
 * none, falls back to the chat's account and languages from ChatSetHelper. saveChatPageInfo
 * inserts that row or, when allowed, overwrites it. Rows are keyed by user id, chat id and page id
 * together, and the DbUtil and ChatSetHelper are created on first use and kept for this instance.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.ChatSet
{
    /// <summary>
    /// 页面（聊天窗口内的单个会话页）独立的语言设置
    /// </summary>
    internal class ChatPageHelper
    {
        private DbUtil? _dbUtil;

        private DbUtil getDbUtil()
        {
            return _dbUtil ?? (_dbUtil = new DbUtil());
        }

        private ChatSetHelper? _chatSetHelper;

        private ChatSetHelper getChatSetHelper()
        {
            return _chatSetHelper ?? (_chatSetHelper = new ChatSetHelper());
        }

        /// <summary>
        /// 取得页面的语言设置；没有时返回聊天本身的设置（聊天也没有时 accountid 为空）
        /// </summary>
        public ChatPageLangInfo getInfo(string uid, string chatId, string pageId)
        {
            // The key fields are filled before any lookup, so on error or when nothing is found
            // the caller still gets them back, with empty settings.
            ChatPageLangInfo info = new ChatPageLangInfo { uid = uid, chatid = chatId, pageid = pageId };
            try
            {
                using (ChatPageContext ctx = new ChatPageContext())
                {
                    // AsNoTracking suits this read-only lookup; the first row matching all three
                    // keys is used.
                    var e = ctx.tbl_chatpage.AsNoTracking().Where(t => t.chatpage_uid == uid
                        && t.chatpage_chatid == chatId && t.chatpage_pageid == pageId).FirstOrDefault();
                    if (e != null)
                    {
                        info.platform = e.chatpage_platform;
                        info.accountid = e.chatpage_accountid;
                        info.selflang = e.chatpage_selflang;
                        info.targetlang = e.chatpage_targetlang;
                        return info;
                    }
                }
                // 页面没有独立设置时，返回聊天本身的账号和语言
                var chat = getChatSetHelper().getChatSetInfo(chatId);
                // Only a successful chat lookup copies values; otherwise platform and both
                // languages stay empty too.
                if (chat.success)
                {
                    info.platform = chat.info.chatset_platform;
                    info.accountid = chat.info.chatset_accountid;
                    info.selflang = chat.info.chatset_selflang;
                    info.targetlang = chat.info.chatset_targetlang;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and whatever was filled in so far is returned.
                QiLog.error(ex, "ChatPageHelper.getInfo error!");
            }
            return info;
        }

        /// <summary>
        /// 保存页面语言设置；已存在时 isUpdate 为 true 才覆盖
        /// </summary>
        public bool saveChatPageInfo(ChatPageLangInfo info, bool isUpdate)
        {
            try
            {
                using (ChatPageContext ctx = new ChatPageContext())
                {
                    // This query is tracked, so edits to an existing row below are picked up by
                    // SaveChanges.
                    var e = ctx.tbl_chatpage.Where(t => t.chatpage_uid == info.uid
                        && t.chatpage_chatid == info.chatid && t.chatpage_pageid == info.pageid).FirstOrDefault();
                    if (e == null)
                    {
                        // A new row gets an id from DbUtil plus the three key fields; its settings
                        // are then copied below, as for an update.
                        e = new ChatPageEntity { chatpage_id = getDbUtil().buildNewId(), chatpage_uid = info.uid, chatpage_chatid = info.chatid, chatpage_pageid = info.pageid };
                        ctx.Add(e);
                    }
                    else if (!isUpdate)
                    {
                        // When the row exists and isUpdate is false, nothing is written and false
                        // is returned.
                        return false;
                    }
                    e.chatpage_platform = info.platform;
                    e.chatpage_accountid = info.accountid;
                    e.chatpage_selflang = info.selflang;
                    e.chatpage_targetlang = info.targetlang;
                    // The update time always changes, so saving identical settings still writes
                    // the row and returns true.
                    e.chatpage_updatetime = DateTime.Now;
                    return ctx.SaveChanges() > 0;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatPageInfo error!");
                return false;
            }
        }
    }

    /// <summary>
    /// 页面语言设置
    /// </summary>
    public class ChatPageLangInfo
    {
        public string uid { get; set; } = string.Empty;
        public string chatid { get; set; } = string.Empty;
        public string pageid { get; set; } = string.Empty;
        public string platform { get; set; } = string.Empty;
        public string accountid { get; set; } = string.Empty;
        public string selflang { get; set; } = string.Empty;
        public string targetlang { get; set; } = string.Empty;
    }
}
