/*
 * Translates chat text for a user by trying stored sources before the remote service. It checks
 * the chat history table first, then the translation cache through getCacheTarget, then a language
 * check that can answer "--" without a call, and only then TransApi. HTML markup is split off
 * before detection and translation and put back into the result. Successful remote translations
 * are written to both the history and the cache tables: one row per call in the single-item path,
 * and one SaveChanges per table in the batch path. The clear methods delete the active user's
 * history or cache rows, either all of them or those older than the member's configured day count.
 */
using System.Collections;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using RalmeRo.Models.Api.Translate;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Trans
{
    public partial class TransHelper
    {
        /// <summary>
        /// Service, id and language helpers are created on first use by their getters, so use the
        /// getters rather than the fields.
        /// </summary>
        private TransApi _api;
        private DbUtil _dbUtil;
        private LangIdHelper _langIdHelper;
        private CurrLine _currLine;

        public TransHelper()
        {

        }

        private TransApi getApi()
        {
            if (_api == null) { _api = new TransApi(); }
            return _api;
        }

        private DbUtil getDbUtil()
        {
            if (_dbUtil == null) { _dbUtil = new DbUtil(); }
            return _dbUtil;
        }

        private LangIdHelper getLangIdHelper()
        {
            if (_langIdHelper == null) { _langIdHelper = new LangIdHelper(); }
            return _langIdHelper;
        }

        /// <summary>
        /// Returns the newest stored translation for this user, chat, page, type and exact source,
        /// or empty. When no exact row exists and the source has anchor tags, the opening &lt;a
        /// ...&gt; tags and every &lt;/a&gt; are removed and the lookup is repeated with that text,
        /// so "see &lt;a href=x&gt;site&lt;/a&gt;" can match a row saved as "see site".
        /// </summary>
        private string getChatLogTarget(string userId, string chatId, string pageId, int chatType, string sourceText)
        {
            string result = string.Empty;
            // A new context is opened per lookup and disposed at the end; AsNoTracking keeps the
            // rows read here out of the change tracker.
            using (ChatLogContext ctx = new ChatLogContext())
            {
                ChatLogEntity? e = ctx.tbl_chatlog.AsNoTracking().Where(t =>
                    t.chatlog_uid == userId &&
                    t.chatlog_chatid == chatId &&
                    t.chatlog_pageid == pageId &&
                    t.chatlog_type == chatType &&
                    t.chatlog_source == sourceText).OrderByDescending(t => t.chatlog_id).FirstOrDefault();
                // Rows are ordered by chatlog_id descending, so the row with the highest id wins
                // when several match.
                if (e != null)
                {
                    result = e.chatlog_target;
                }
                else
                {
                    if (sourceText.Contains("<a "))
                    {
                        string newSourceText = sourceText;
                        int preindex = newSourceText.IndexOf("<a ");

                        while ( preindex >= 0)
                        {
                            // This value is the length of the tag, not its end position. For "x<a
                            // href=1>y", preindex is 1 and '>' is at 10, so the length is 10. If
                            // no '>' follows, the rest stays as it is and the loop ends.
                            int tagLen = newSourceText.IndexOf(">", preindex) - preindex + 1;
                            if (tagLen <= 0) { break; }
                            string tagText = newSourceText.Substring(preindex, tagLen);
                            // Replace removes every copy of this exact tag, so repeated identical
                            // anchors are cleared in one pass before the next search.
                            newSourceText = newSourceText.Replace(tagText, "");

                            preindex = newSourceText.IndexOf("<a ");
                        }
                        newSourceText = newSourceText.Replace("</a>", "");

                        // Second lookup with the stripped text, where the newest row by creation
                        // time wins; when it also finds nothing, the method returns empty.
                        ChatLogEntity e1 = ctx.tbl_chatlog.AsNoTracking().Where(t =>
                            t.chatlog_uid == userId &&
                            t.chatlog_chatid == chatId &&
                            t.chatlog_pageid == pageId &&
                            t.chatlog_type == chatType &&
                            t.chatlog_source == newSourceText).OrderByDescending(t => t.chatlog_createtime).FirstOrDefault();

                        if(e1 != null)
                        {
                            result = e1.chatlog_target;
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds one history row with a fresh id and the current time, in its own context and
        /// SaveChanges.
        /// </summary>
        private void saveChatLog(string userId, string chatId, string pageId, int chattype,  string sourceText, string targetText)
        {
            using (ChatLogContext ctx = new ChatLogContext())
            {
                ChatLogEntity e = new ChatLogEntity();

                e.chatlog_id = getDbUtil().buildNewId();

                e.chatlog_uid = userId;
                e.chatlog_chatid = chatId;
                e.chatlog_pageid = pageId;
                e.chatlog_type = chattype;
                e.chatlog_source = sourceText;
                e.chatlog_target = targetText;
                e.chatlog_createtime = DateTime.Now;

                ctx.Add(e);
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// All items are written in one SaveChanges call on a shared context.
        /// </summary>
        private void saveChatLogItems(List<ChatLogItemObj> chatLogItems)
        {
            using(ChatLogContext ctx = new ChatLogContext())
            {
                foreach (ChatLogItemObj item in chatLogItems)
                {
                    ChatLogEntity e = new ChatLogEntity();

                    e.chatlog_id = getDbUtil().buildNewId();

                    e.chatlog_uid = item.userId;
                    e.chatlog_chatid = item.chatId;
                    e.chatlog_pageid = item.pageId;
                    e.chatlog_type = item.chattype;
                    e.chatlog_source = item.sourceText;
                    e.chatlog_target = item.targetText;
                    e.chatlog_createtime = DateTime.Now;

                    ctx.Add(e);
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Adds one cache row keyed by user, platform and both language codes, with its use counter
        /// starting at 0.
        /// </summary>
        private void saveChatCache(string userId, string platform, string sourceLang, string targetLang, string sourceText, string targetText)
        {
            using (ChatCacheContext ctx = new ChatCacheContext())
            {
                ChatCacheEntity e = new ChatCacheEntity();

                e.chatcache_id = getDbUtil().buildNewId();

                e.chatcache_uid = userId;
                e.chatcache_platform = platform;
                e.chatcache_sourcelang = sourceLang;
                e.chatcache_targetlang = targetLang;
                e.chatcache_source = sourceText;
                e.chatcache_target = targetText;
                e.chatcache_times = 0;
                e.chatcache_updatetime = DateTime.Now;

                ctx.Add(e);
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Batch counterpart of saveChatCache: all rows share one context and are written by one
        /// SaveChanges call after the loop.
        /// </summary>
        private void saveChatCacheItems(List<ChatCacheItemObj> chatCacheItems)
        {
            using (ChatCacheContext ctx = new ChatCacheContext())
            {
                foreach (ChatCacheItemObj item in chatCacheItems)
                {
                    ChatCacheEntity e = new ChatCacheEntity();

                    e.chatcache_id = getDbUtil().buildNewId();

                    e.chatcache_uid = item.userId;
                    e.chatcache_platform = item.platform;
                    e.chatcache_sourcelang = item.sourceLang;
                    e.chatcache_targetlang = item.targetLang;
                    e.chatcache_source = item.sourceText;
                    e.chatcache_target = item.targetText;
                    e.chatcache_times = 0;
                    e.chatcache_updatetime = DateTime.Now;

                    ctx.Add(e);
                }
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// Resolves one message. The full text, markup included, is the key for history and cache
        /// lookups and saves, while the stripped text is what is validated and sent. Returns empty
        /// when the stripped text is empty, the stored or translated text or "--" on success, and
        /// the service message when the call fails.
        /// </summary>
        public async Task<string> getQuareTiaget(TransSourceInfo info)
        {
            string sourceText = info.sourceText;


            TransSourceHtmlSplitObj splitHtmlInfo = QiUtil.splitStringByHtml(sourceText);
            string pureSourceText = splitHtmlInfo.sourceText;

            string result = string.Empty;
            // Text that is only markup, or empty, skips every step and returns an empty string.
            if (!string.IsNullOrEmpty(pureSourceText))
            {


                


                // isGetByNet stays true until one step produces an answer; each later block runs
                // only while it is still true, so the first source that answers wins.
                bool isGetByNet = true;

                int chatType = info.messagetype;
                // History rows store type 2 under type 1, so lookups and saves use chatType while
                // the branching below still reads messagetype.
                if(chatType == 2) { chatType = 1; }

                // History is only consulted for types 0 and 1; type 2 and the default -1 of
                // TransSourceInfo go straight to the cache lookup.
                if(info.messagetype == 0 || info.messagetype == 1)
                {
                    string chatLogTarget = getChatLogTarget(info.userid, info.chatid, info.pageid, chatType, sourceText);
                    if (!string.IsNullOrEmpty(chatLogTarget))
                    {
                        result = chatLogTarget;
                        isGetByNet = false;
                    }
                }

                if (isGetByNet)
                {
                    // A cache hit is returned as stored, with no markup rebuild and no history
                    // write.
                    string cacheTarget = getCacheTarget(info.userid, info.platform, info.sourceLang, info.targetLang, sourceText);
                    if (!string.IsNullOrEmpty(cacheTarget))
                    {
                        result = cacheTarget;
                        isGetByNet = false;
                    }
                }

                if (isGetByNet)
                {
                    // If the text validates for the target language and not for the source, the
                    // answer is "--" and no request is made; nothing is saved for it.
                    int tLevel = int.Parse(getLangIdHelper().validLang(info.targetLang, pureSourceText)["result"].ToString());
                    int sLevel = int.Parse(getLangIdHelper().validLang(info.sourceLang, pureSourceText)["result"].ToString());
                    if (tLevel == 1 && sLevel != 1)
                    {
                        result = "--";
                        isGetByNet = false;
                    }
                }

                

                if (isGetByNet)
                {
                    bool isSourceAuto = false;
                    string sourceLang = info.sourceLang;
                    // "1000" is taken as already asking for detection. For any other code, a
                    // validLang result of 0 also switches to detection, and when a langcode comes
                    // back, that code replaces the declared one.
                    if(info.sourceLang == "1000")
                    {
                        isSourceAuto = true;
                    }
                    else
                    {
                        Hashtable autoHashtable = getLangIdHelper().validLang(info.sourceLang, pureSourceText);
                        if ((int)autoHashtable["result"] == 0)
                        {
                            isSourceAuto = true;
                            string langcode = autoHashtable["langcode"].ToString();
                            if (!string.IsNullOrEmpty(langcode))
                            {
                                sourceLang = langcode;
                            }
                        }
                    }


                    // Request fields come from info; only sourceLang depends on detection.
                    TransClientRequest request = new TransClientRequest();

                    request.platform = info.platform;
                    request.userId = info.userid;
                    request.accountId = info.accountid;
                    if (isSourceAuto)
                    {
                        // With detection on, "GOO" and "TEN" are sent "1000"; "DEE" and all other
                        // platforms are sent the detected code, or the declared code if none was
                        // found.
                        switch (info.platform)
                        {
                            case "GOO":
                            case "TEN":
                                request.sourceLang = "1000";
                                break;
                            case "DEE":
                            default:
                                request.sourceLang = sourceLang;
                                break;
                        }
                    }
                    else
                    {
                        // Without detection the declared source code is sent unchanged.
                        request.sourceLang = info.sourceLang;
                    }
                    request.targetLang = info.targetLang;
                    request.sourceTxt = pureSourceText;



                    // An exception from the service call is not caught here and reaches the
                    // caller.
                    TransClientResponse response = await getApi().getTransAction(request).ConfigureAwait(false);
                    if (response.success)
                    {
                        result = response.targetText;
                        
                        // Markup removed before sending is merged back into the translated text,
                        // so history and cache hold the marked-up result.
                        if (splitHtmlInfo.isHtml)
                        {
                            result = QiUtil.buildTargetString(result, splitHtmlInfo.htmlList);
                        }

                        // Type 2 is stored reversed, with the translation as source and the
                        // original as target, so a later type 1 lookup of the translated text
                        // returns the original.
                        if (info.messagetype == 2)
                        {
                            saveChatLog(info.userid, info.chatid, info.pageid, chatType, result, sourceText);
                        }
                        else
                        {
                            saveChatLog(info.userid, info.chatid, info.pageid, chatType, sourceText, result);
                        }

                            // The cache is keyed by the declared source language even when a
                            // detected code was sent.
                            saveChatCache(info.userid, info.platform, info.sourceLang, info.targetLang, sourceText, result);
                    }
                    else
                    {

                        // On failure the service message is returned in place of a translation,
                        // and neither table is written.
                        result = response.message;
                    }

                }
            }

            return result;
        }
        /// <summary>
        /// Batch form of getQuareTiaget. It returns a JSON array of response items, and returns
        /// "[]" on any exception. Items resolved one by one are added in order of processing. Items
        /// with a usable declared source are collected and sent in one batch call, and their
        /// results are appended last, so callers must match results by inx and not by position.
        /// </summary>
        public async Task<string> getBatchQuareTiaget(TransBatchSourceInfo info)
        {
            try
            {
                List<BatchTransMessageRequestItem> items = info.sourceItems;
                // Response items in the order they were resolved, serialized as the method's
                // return value.
                List<BatchTransMessageResponseItem> result = new List<BatchTransMessageResponseItem>();

                // transItems collects items for the single batch request; chatLogItems and
                // chatCacheItems collect rows to write once after all requests.
                List<BatchTransMessageRequestItem> transItems = new List<BatchTransMessageRequestItem>();
                List<ChatLogItemObj> chatLogItems = new List<ChatLogItemObj>();
                List<ChatCacheItemObj> chatCacheItems = new List<ChatCacheItemObj>();

                // Every item uses the batch's user, chat, page, languages and platform; only text,
                // inx and sendtype come from the item.
                foreach (BatchTransMessageRequestItem item in items)
                {

                    string sourceText = item.sourceText;

                    TransSourceHtmlSplitObj splitHtmlInfo = QiUtil.splitStringByHtml(sourceText);
                    string pureSourceText = splitHtmlInfo.sourceText;
                    string targetText = string.Empty;


                    // Items whose stripped text is empty get no response item at all.
                    if (!string.IsNullOrEmpty(pureSourceText))
                    {
                        bool isGetByNet = true;
                        // sendtype is parsed as an integer; a non-numeric value throws, and the
                        // whole call returns "[]".
                        int sendType = int.Parse(item.sendtype);
                        int chatType = sendType;
                        string sourceLang = info.sourceLang;
                        string targetLang = info.targetLang;

                        // As in getQuareTiaget, sendtype 2 is looked up and stored under history
                        // type 1.
                        if (chatType == 2) { chatType = 1; }

                        if (sendType == 0 || sendType == 1)
                        {
                            // A history hit answers the item with the stored text and skips the
                            // remaining steps.
                            string chatLogTarget = getChatLogTarget(info.userid, info.chatid, info.pageid, chatType, sourceText);
                            if (!string.IsNullOrEmpty(chatLogTarget))
                            {
                                isGetByNet = false;
                                BatchTransMessageResponseItem responseItem = new BatchTransMessageResponseItem();
                                responseItem.inx = item.inx;
                                responseItem.sourceText = sourceText;
                                responseItem.targetText = chatLogTarget;

                                result.Add(responseItem);
                            }
                        }

                        if (isGetByNet)
                        {
                            // A cache hit is returned as stored and adds no rows.
                            string cacheTarget = getCacheTarget(info.userid, info.platform, sourceLang, targetLang, sourceText);
                            if (!string.IsNullOrEmpty(cacheTarget))
                            {
                                isGetByNet = false;
                                BatchTransMessageResponseItem responseItem = new BatchTransMessageResponseItem();
                                responseItem.inx = item.inx;
                                responseItem.sourceText = sourceText;
                                responseItem.targetText = cacheTarget;

                                result.Add(responseItem);
                            }
                        }

                        if (isGetByNet)
                        {
                            int tLevel = int.Parse(getLangIdHelper().validLang(targetLang, pureSourceText)["result"].ToString());
                            int sLevel = int.Parse(getLangIdHelper().validLang(sourceLang, pureSourceText)["result"].ToString());
                            // The same check as in getQuareTiaget answers the item with "--" and
                            // no request.
                            if (tLevel == 1 && sLevel != 1)
                            {
                                targetText = "--";
                                isGetByNet = false;
                                BatchTransMessageResponseItem responseItem = new BatchTransMessageResponseItem();
                                responseItem.inx = item.inx;
                                responseItem.sourceText = sourceText;
                                responseItem.targetText = targetText;

                                result.Add(responseItem);
                            }
                        }


                        if (isGetByNet)
                        {
                            bool isSourceAuto = false;
                            string realSourceLang = sourceLang;
                            // When the batch declares "1000", every item that reaches this point
                            // is sent alone, and none go into the batch request.
                            if (sourceLang == "1000")
                            {
                                isSourceAuto = true;
                            }
                            else
                            {
                                // A validLang result of 0 routes the item to a single detected
                                // request; any other result sends it in the batch with the
                                // declared source.
                                Hashtable autoHashtable = getLangIdHelper().validLang(sourceLang, pureSourceText);

                                if ((int)autoHashtable["result"] == 0)
                                {
                                    isSourceAuto = true;
                                    string langcode = autoHashtable["langcode"].ToString();
                                    if (!string.IsNullOrEmpty(langcode))
                                    {
                                        realSourceLang = langcode;
                                    }
                                }
                            }

                            // Only items that need auto detection are translated one at a time
                            // here, as plain text like getQuareTiaget.
                            if (isSourceAuto)
                            {
                                TransClientRequest request = new TransClientRequest();
                                request.platform = info.platform;
                                request.userId = info.userid;
                                request.accountId = info.accountid;
                                request.sourceTxt = pureSourceText;
                                request.targetLang = info.targetLang;


                                // Same platform rule as getQuareTiaget for which source code is
                                // sent.
                                switch (info.platform)
                                {
                                    case "GOO":
                                    case "TEN":
                                        request.sourceLang = "1000";
                                        break;
                                    case "DEE":
                                    default:
                                        request.sourceLang = realSourceLang;
                                        break;
                                }

                                // Requests run one after another, each awaited inside the loop.
                                TransClientResponse response = await getApi().getTransAction(request).ConfigureAwait(false);

                                if (response.success)
                                {
                                    targetText = response.targetText;

                                    if (splitHtmlInfo.isHtml)
                                    {
                                        targetText = QiUtil.buildTargetString(targetText, splitHtmlInfo.htmlList);
                                    }

                                    BatchTransMessageResponseItem responseItem = new BatchTransMessageResponseItem();
                                    responseItem.inx = item.inx;
                                    responseItem.sourceText = sourceText;
                                    responseItem.targetText = targetText;

                                    result.Add(responseItem);

                                    // Sendtype 2 is stored in history reversed, with the
                                    // translation as the source, as in getQuareTiaget. 0 and 1
                                    // are stored in reading order.
                                    if (sendType == 2)
                                    {
                                        chatLogItems.Add(new ChatLogItemObj()
                                        {
                                            userId = info.userid,
                                            chatId = info.chatid,
                                            pageId = info.pageid,
                                            chattype = chatType,
                                            sourceText = targetText,
                                            targetText = sourceText
                                        });
                                    }
                                    else
                                    {
                                        chatLogItems.Add(new ChatLogItemObj()
                                        {
                                            userId = info.userid,
                                            chatId = info.chatid,
                                            pageId = info.pageid,
                                            chattype = chatType,
                                            sourceText = sourceText,
                                            targetText = targetText
                                        });
                                    }

                                    // Cached under the batch's declared languages, not the
                                    // detected code.
                                    chatCacheItems.Add(new ChatCacheItemObj()
                                    {
                                        userId = info.userid,
                                        platform = info.platform,
                                        sourceLang = sourceLang,
                                        targetLang = targetLang,
                                        sourceText = sourceText,
                                        targetText = targetText
                                    });
                                }
                                else
                                {
                                    // A failed single request answers with the service message and
                                    // saves nothing for the item.
                                    result.Add(new BatchTransMessageResponseItem() { inx = item.inx, sourceText = sourceText, targetText = response.message });
                                }
                            }
                            else
                            {
                                // The item is queued as received, markup included, and batch
                                // results are added without buildTargetString.
                                transItems.Add(item);
                            }
                        }


                    }

                }


                // A failed batch response answers the service message for each of its items, as
                // getQuareTiaget does.
                if (transItems.Count > 0)
                {
                    // One request carries all queued items with the batch's declared languages.
                    TransClientBatchRequest batchRequest = new TransClientBatchRequest();

                    batchRequest.platform = info.platform;
                    batchRequest.userId = info.userid;
                    batchRequest.accountId = info.accountid;
                    batchRequest.sourceLang = info.sourceLang;
                    batchRequest.targetLang = info.targetLang;
                    batchRequest.sourceTxtList = transItems;

                    // An exception here, like any other in this method, is caught below and turns
                    // the whole answer into "[]", dropping results already gathered.
                    TransClientBatchResponse batchResponse = await getApi().getBatchTransAction(batchRequest).ConfigureAwait(false);
                    if (batchResponse.success)
                    {
                        result.AddRange(batchResponse.targetTextList);

                        foreach (BatchTransMessageResponseItem itemResult in batchResponse.targetTextList)
                        {
                            // Each batch result is logged under its item's sendtype, reversed for
                            // 2 only, like the items translated one by one.
                            int sendType = int.Parse(transItems.First(t => t.inx == itemResult.inx).sendtype);
                            chatLogItems.Add(new ChatLogItemObj()
                            {
                                userId = info.userid,
                                chatId = info.chatid,
                                pageId = info.pageid,
                                chattype = sendType == 2 ? 1 : sendType,
                                sourceText = sendType == 2 ? itemResult.targetText : itemResult.sourceText,
                                targetText = sendType == 2 ? itemResult.sourceText : itemResult.targetText
                            });

                            chatCacheItems.Add(new ChatCacheItemObj()
                            {
                                userId = info.userid,
                                platform = info.platform,
                                sourceLang = info.sourceLang,
                                targetLang = info.targetLang,
                                sourceText = itemResult.sourceText,
                                targetText = itemResult.targetText
                            });
                        }

                    }
                    else
                    {
                        foreach (BatchTransMessageRequestItem item in transItems)
                        {
                            result.Add(new BatchTransMessageResponseItem() { inx = item.inx, sourceText = item.sourceText, targetText = batchResponse.message });
                        }
                    }
                }


                // Both tables are written only after all requests finish; a database error at this
                // point still returns "[]" although translations were obtained.
                if (chatLogItems.Count > 0)
                {
                    saveChatLogItems(chatLogItems);
                }

                if (chatCacheItems.Count > 0)
                {
                    saveChatCacheItems(chatCacheItems);
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch(Exception ex)
            {
                QiLog.warn("getBatchQuareTiaget is error!return []" + ex.Message);
                return "[]";
            }

        }


        /// <summary>
        /// Deletes the active user's cache rows. With isAll false, it deletes only rows updated
        /// more than memberset_trcachedays days ago. For example, with 7 days, a row updated 8 days
        /// ago goes.
        /// </summary>
        public void clearChatCache(bool isAll=false)
        {
            // A new Curruser is created on each call; when no active user is found, nothing is
            // deleted.
            Curruser _currUser = new Curruser();
            CurruserEntity currUserInfo = _currUser.getActiveCurrUser();

            if(currUserInfo != null)
            {
                string currUserId = currUserInfo.curruser_uid;
                using (ChatCacheContext ctx = new ChatCacheContext())
                {
                    if (isAll)
                    {
                        // ExecuteDelete runs a single delete statement in the database without
                        // loading the rows.
                        ctx.tbl_chatcache.Where(t => t.chatcache_uid == currUserId).ExecuteDelete();
                    }
                    else
                    {
                        // The day count is read from the active user's member settings on each
                        // call.
                        MemberSet _memberSet = new MemberSet();
                        MemberSetEntity _memberSetInfo = _memberSet.getMembersetInfo(currUserId);

                        // A setting of 0 makes the cutoff the present moment, so every row updated
                        // before now is deleted.
                        int trcacheDays = _memberSetInfo.memberset_trcachedays;

                        ctx.tbl_chatcache.Where(t => t.chatcache_uid == currUserId && t.chatcache_updatetime < DateTime.Now.AddDays(trcacheDays * -1)).ExecuteDelete();
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as clearChatCache, applied to history rows using memberset_cachedays and the
        /// creation time. With 30 days, a row created 31 days ago is deleted and one created 29
        /// days ago is kept.
        /// </summary>
        public void clearChatLog(bool isAll = false)
        {
            Curruser _currUser = new Curruser();
            CurruserEntity currUserInfo = _currUser.getActiveCurrUser();

            if (currUserInfo != null)
            {
                string currUserId = currUserInfo.curruser_uid;
                using (ChatLogContext ctx = new ChatLogContext())
                {
                    if (isAll)
                    {
                        ctx.tbl_chatlog.Where(t => t.chatlog_uid == currUserId).ExecuteDelete();
                    }
                    else
                    {
                        MemberSet _memberSet = new MemberSet();
                        MemberSetEntity _memberSetInfo = _memberSet.getMembersetInfo(currUserId);

                        int cacheDays = _memberSetInfo.memberset_cachedays;

                        ctx.tbl_chatlog.Where(t => t.chatlog_uid == currUserId && t.chatlog_createtime < DateTime.Now.AddDays(cacheDays * -1)).ExecuteDelete();
                    }
                }
            }
        }

    }

    /// <summary>
    /// Input to getQuareTiaget. messagetype defaults to -1, which skips the history lookup and is
    /// stored as history type -1 if a remote translation succeeds.
    /// </summary>
    public class TransSourceInfo
    {
        public string userid { get; set; } = string.Empty;
        public string accountid { get; set; } = string.Empty;
        public string platform { get; set; } = string.Empty;
        public int messagetype { get; set; } = -1;

        public string sourceLang { get; set; } = string.Empty;
        public string targetLang { get; set; } = string.Empty;
        public string sourceText { get; set; } = string.Empty;
        public string chatid { get; set; } = string.Empty;
        public string pageid { get; set; } = string.Empty;
        public string messageid { get; set; } = string.Empty;
        public TransSourceInfo() { }
    }

    /// <summary>
    /// Produced by QiUtil.splitStringByHtml. sourceText is the text that is validated and sent for
    /// translation, and when isHtml is true, htmlList is passed with the translation to
    /// QiUtil.buildTargetString.
    /// </summary>
    public class TransSourceHtmlSplitObj
    {
        public string sourceText { get; set; } = string.Empty;
        public bool isHtml {  get; set; }
        public List<string> htmlList { get; set; } = new List<string>();

        public TransSourceHtmlSplitObj() { }
    }
}
