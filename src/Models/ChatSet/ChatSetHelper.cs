/*
 * Stores and reads a user's chat entries (rows of tbl_chatset) and the numbered groups they are
 * sorted into (rows of tbl_chatgroup), using EF Core through ChatsetContext and ChatgroupContext.
 * Every method opens its own short-lived context and scopes most queries to the user id read from
 * Curruser when the method runs. Adding entries runs saveChatSetInfo, which checks the group with
 * getGroupInfo, resolves the platform code, checks the per-group limit with getGroupChatsetNums,
 * then calls saveChatSetBaseInfo once per entry; that call takes its index from getLastInx and its
 * title from getDefaultTitle. The group list and group picker seed nine default groups through
 * buildDefaultChatGroup before reading. Most public methods catch exceptions, log them with QiLog
 * and return a failure response, an empty list or 0.
 */
using Microsoft.EntityFrameworkCore;
using SukiUI.Dialogs;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using RalmeRo.Models.Api;
using RalmeRo.Models.Api.ChatSet;
using RalmeRo.Models.Api.Platform;
using RalmeRo.Models.Comment;
using RalmeRo.Models.Data;
using RalmeRo.Models.Data.Context;
using RalmeRo.Models.Data.Entity;
using RalmeRo.Models.Trans;

namespace RalmeRo.Models.ChatSet
{
    /// <summary>
    /// Chatset helper
    /// </summary>
    internal class ChatSetHelper
    {
        /// <summary>
        /// Created on first use by getDbUtil and then reused for every id this instance generates
        /// through buildNewId.
        /// </summary>
        private DbUtil _dbUtil;
        /// <summary>
        /// Created here and re-created by getCurrUser only if the field is null, so all methods of
        /// one helper instance share one Curruser object.
        /// </summary>
        private Curruser _currUser = new Curruser();

        public ChatSetHelper() { }

        /// <summary>
        /// Each user-scoped method calls this and then getActiveCurrUser().curruser_uid, so the
        /// user id is looked up each time a method runs and is not stored in a field.
        /// </summary>
        private Curruser getCurrUser()
        {
            if (_currUser == null)
            {
                _currUser = new Curruser();
            }
            return _currUser;
        }
        /// <summary>
        /// On the first call this builds the DbUtil; later calls return the same instance.
        /// </summary>
        private DbUtil getDbUtil()
        {
            if (_dbUtil == null)
            {
                _dbUtil = new DbUtil();
            }
            return _dbUtil;
        }

        /// <summary>
        /// 检测聊天标题是否合法
        /// </summary>
        /// <param name="title"></param>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public bool validChatsetTitle(string title,string chatsetId)
        {
            // Two titles count as equal after both are trimmed and lower-cased. Only the current
            // user's rows are checked, and the entry being edited is left out, so saving an entry
            // with its own unchanged title does not count as a clash.
            bool isValid = true;
            
            // The owner filter below uses this id, so the same title held by another user is not a
            // conflict.
            string currId = getCurrUser().getActiveCurrUser().curruser_uid;

            // For a new entry the id left out stays 0, so the check skips only a stored row whose
            // id is 0. A non-numeric chatsetId makes long.Parse throw, and this method has no
            // catch, so the exception reaches the caller.
            long currChatsetId = 0;
            if (!string.IsNullOrEmpty(chatsetId))
            {
                currChatsetId = long.Parse(chatsetId);
            }
            using (ChatsetContext dbContext = new ChatsetContext())
            {
                // The filter runs as one COUNT query. Any match returns false: for example, a
                // stored "Team A" when the new title is " team a ".
                int cntNum = dbContext.tbl_chatset.AsNoTracking().Where(t =>
                t.chatset_title.Trim().ToLower() == title.Trim().ToLower()
                && t.chatset_uid == currId
                && t.chatset_id != currChatsetId
                ).Count();
                if(cntNum>0)
                {
                    isValid = false;
                }
            }
            return isValid;
        }

        /// <summary>
        /// 获取最大inx(同一用户下)
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private int getLastInx(string userId)
        {
            // Returns the highest chatset_inx among the user's rows, or 0 when the user has none;
            // callers add 1 to get the next index. With rows at 1, 2 and 5 it returns 5 and the
            // next entry gets 6, so gaps are not filled. The query runs in its own context without
            // tracking.
            int lastInx = 0;
            using (ChatsetContext dbContext=new ChatsetContext())
            {
                var rtnObj = dbContext.tbl_chatset.AsNoTracking()
                    .Where(t => t.chatset_uid == userId)
                    .OrderByDescending(t => t.chatset_inx)
                    .FirstOrDefault();
                if (rtnObj != null)
                {
                    lastInx = rtnObj.chatset_inx;
                }
            }
            return lastInx;
        }

        /// <summary>
        /// 保存聊天设置
        /// </summary>
        /// <param name="addInfo"></param>
        /// <returns></returns>
        public BoolResponse saveChatSetInfo(ChatSetAddObj addInfo)
        {
            // Any exception from the group lookup, the platform list, the count or the inserts is
            // caught below and becomes result false with the generic retry message.
            try
            {
              

                var rtnObj = new BoolResponse();

                //1.获取用户ID
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;

                //2.获取参数
                long groupid = addInfo.GroupId;
                // AddNum is the number of identical entries to create in one request; each one
                // gets its own index and generated title.
                int addNum = addInfo.AddNum;
                string chatType = addInfo.ChatType;
                bool isOK = true;
                // isOK and retMsg start as success and are only ever switched to failure, so the
                // response carries the last failure message seen.
                string retMsg = "Success";

                //2.1 获取分组信息
                var groupInfo = getGroupInfo(groupid);
                // getGroupInfo succeeds only when the group exists and belongs to the current
                // user, so an unknown group, or one owned by another user, stops the request
                // before anything is written.
                if (!groupInfo.success)
                {
                    isOK = false;
                    retMsg = groupInfo.message;
                }
                else
                {
                    // The Platform field of the request is an account id; it is stored as
                    // chatset_accountid and used only to look up the matching platform code.
                    string accountId = addInfo.Platform;
                    string platCode = string.Empty;

                    //获取platform信息
                    PlatformHelper platformHelper = new PlatformHelper();
                    List<MemberPlatformInfo> lisInfo = platformHelper.getPlatformList();

                    if (lisInfo.Count >0)
                    {
                        // The loop does not stop at the first match, so when several platform
                        // entries share the account id the last one's platcode is used. With no
                        // match, platCode stays empty and the entries are saved with an empty
                        // platform.
                        foreach(var item in lisInfo)
                        {
                            if (item.accountid== accountId)
                            {
                                platCode =item.platcode;
                            }
                        }
                    }

                    //3.判断数量是否已经超额
                    int allNum = getGroupChatsetNums(groupid);
                    // The count taken before inserting is added to the requested number. With 8
                    // entries in the group and 3 requested, 11 is compared with
                    // QiGlobal.MAX_CHAT_NUM, and if 11 is larger the whole request is refused and
                    // nothing is added.
                    if ((allNum + addNum) > QiGlobal.MAX_CHAT_NUM)
                    {
                        isOK = false;
                        // The refusal message embeds the limit value so the user sees the cap.
                        retMsg = "超过每组最大数量，每组最多添加"+ QiGlobal.MAX_CHAT_NUM.ToString() +"个应用";
                    }
                    else
                    {
                        //3.1 保存基础信息
                        for (int i=1;i<=addNum;i++)
                        {
                            // Each pass saves its own row in its own context, and getLastInx is
                            // read again each time, so the index and default title advance row by
                            // row. A failure does not end the loop, and rows saved before it stay
                            // in the table.
                            var baseObj = new ChatSetBaseObj();
                            baseObj.chatset_uid = userId;
                            baseObj.chatset_groupid = groupid;                        
                            baseObj.chatset_type = chatType;
                            baseObj.chatset_isopen = addInfo.IsOpenTrans;
                            baseObj.chatset_isgrouptrans = addInfo.IsGroupTrans;
                            baseObj.chatset_selflang = addInfo.SelfLang;
                            baseObj.chatset_selfcolor = addInfo.SelfColor;
                            baseObj.chatset_targetlang = addInfo.TargetLang;
                            baseObj.chatset_targetcolor = addInfo.TargetColor;
                            baseObj.chatset_accountid = accountId;
                            baseObj.chatset_platform = platCode;

                            // Proxy fields are copied only when IsProxy is true; otherwise they
                            // keep whatever values a new ChatSetBaseObj starts with.
                            if (addInfo.IsProxy)
                            {
                                baseObj.chatset_isproxy = addInfo.IsProxy;
                                baseObj.chatset_proxytype = addInfo.ProxyType;
                                baseObj.chatset_proxyhost = addInfo.ProxyHost;
                                baseObj.chatset_proxyport = addInfo.ProxyPort;
                                baseObj.chatset_proxyusername = addInfo.ProxyUsername;
                                baseObj.chatset_proxypassword = addInfo.ProxyPassword;
                            }
                            // chatset_id is never set on baseObj, so saveChatSetBaseInfo takes its
                            // insert branch; a failed insert fails the whole call.
                            var saveRes = saveChatSetBaseInfo(baseObj);
                            // A failed insert does not stop later iterations; only the message of
                            // the latest failing row is kept.
                            if (!saveRes.success)
                            {
                                isOK = false;
                                retMsg = saveRes.message;
                            }
                        }

                    }
                   

                }
                // When group validation fails or the limit is exceeded, the response is built here
                // with the message set on that path.
                rtnObj.result = isOK;
                rtnObj.message = retMsg;
                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatSetInfo error!");
                // The exception detail goes only to the log; the caller receives a fixed message.
                return new BoolResponse() { result = false, message = "保存失败，请重试！如重复出现，可联系在线客服。" };
            }
        }
        /// <summary>
        /// 设置分组翻译是否开启
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="isGroupOpen"></param>
        public bool setGroupOpen(long chatId,bool isGroupOpen)
        {
            // This method and the next two toggles share one pattern: load the row by primary key,
            // change one flag, mark the row modified and save. They return false when the id is
            // not found, and otherwise whether SaveChanges wrote at least one row.
            using (ChatsetContext dbContext = new ChatsetContext())
            {
                //获得聊天工具数据信息
                var upObj = dbContext.tbl_chatset.Find(chatId);
                if(upObj!=null)
                {
                    upObj.chatset_isgrouptrans = isGroupOpen;
                    // Update marks the entity as modified, so SaveChanges writes the row's columns
                    // back, not only the flag that changed.
                    dbContext.Update(upObj);
                    // Returning inside the using block still disposes the context before the
                    // caller gets the result.
                    return dbContext.SaveChanges() > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// 单个工具的是否翻译评论属性设置
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="isComment"></param>
        public bool setCommentOpen(long chatId, bool isComment)
        {
            // Sets chatset_iscomment for one entry; this column is read back by getChatSetInfo.
            using (ChatsetContext dbContext = new ChatsetContext())
            {
                //获得聊天工具数据信息
                var upObj = dbContext.tbl_chatset.Find(chatId);
                if (upObj != null)
                {
                    upObj.chatset_iscomment = isComment;
                    dbContext.Update(upObj);
                    return dbContext.SaveChanges() > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// 设置单个组件的翻译开启状态
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="isOpen"></param>
        public bool setTransOpen(long chatId, bool isOpen)
        {
            // Sets chatset_isopen for one entry; getGroupChatsetList and getChatSetInfo both
            // return this flag.
            using (ChatsetContext dbContext = new ChatsetContext())
            {
                //获得聊天工具数据信息
                var upObj = dbContext.tbl_chatset.Find(chatId);
                if (upObj != null)
                {
                    upObj.chatset_isopen = isOpen;
                    dbContext.Update(upObj);
                    return dbContext.SaveChanges() > 0;
                }
            }
            return false;
        }
        /// <summary>
        /// 设置accountId信息，登录过程中隐藏已经设置过AccountId的通道
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="accountId"></param>
        public void setAccountId(long chatId,string accountId)
        {
            // A null or empty account id returns without touching the database, so this method can
            // set an account id but never clear one. It returns nothing, so callers cannot tell
            // whether the row was found.
            if (string.IsNullOrEmpty(accountId)) return;

            using (ChatsetContext dbContext = new ChatsetContext())
            {
                //获得聊天工具数据信息
                var upObj = dbContext.tbl_chatset.Find(chatId);
                // A missing id does nothing and raises no error.
                if (upObj != null)
                {
                    upObj.chatset_accountid = accountId;
                    dbContext.Update(upObj);

                    // Save before the context is disposed, retrying once if the database is locked.
                    try
                    {
                        // Only the DbUpdateException whose inner SQLite error matches the filter
                        // below is retried; any other exception leaves the method, which has no
                        // outer catch.
                        dbContext.SaveChanges();
                    }
                    catch (DbUpdateException ex) when (ex.InnerException is SQLiteException sqliteEx && sqliteEx.ErrorCode == 6)
                    {
                        // Handle the locked database issue.
                        Console.WriteLine("Database is locked. Retrying...");
                        System.Threading.Thread.Sleep(1000); // Wait and retry
                        // The single retry runs after a one-second pause that blocks the calling
                        // thread; if it fails again the exception propagates to the caller.
                        dbContext.SaveChanges();
                    }
                }
            }
        }
        /// <summary>
        /// 更新聊天设置
        /// </summary>
        /// <param name="saveInfo"></param>
        public ChatSetSaveResponse saveChatSetBaseInfo(ChatSetBaseObj saveInfo)
        {
            // An empty chatset_id selects insertion; otherwise the string is parsed as the id of
            // an existing row to overwrite. Both paths report success only when SaveChanges wrote
            // rows, and then return the id as a string. Parse and database errors are logged and
            // turned into the generic failure message.
            try
            {
                var rtnObj = new ChatSetSaveResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                int saveRtn = 0;
                // newId is set on both paths and returned to the caller as chatsetid on success.
                long newId = 0;

                using (ChatsetContext dbContext=new ChatsetContext())
                {
                    string chatsetId = saveInfo.chatset_id;
                    string chatType = saveInfo.chatset_type;
                    if (string.IsNullOrEmpty(chatsetId))
                    {
                        // The index is the user's highest index plus 1, and it is passed to
                        // getDefaultTitle so the number in the title matches the index. With a
                        // highest index of 6 and a type key that has no case of its own, the row
                        // gets index 7 and the title CHAT_007. Any title in saveInfo is not used
                        // on insert.
                        int inx = getLastInx(userId) + 1;

                        // Ids come from DbUtil.buildNewId, not from the database, so the new id is
                        // known before the row is saved.
                        newId = getDbUtil().buildNewId();
                        ChatsetEntity addObj = new ChatsetEntity();
                        addObj.chatset_id = newId;
                        addObj.chatset_groupid = saveInfo.chatset_groupid;
                        addObj.chatset_uid = userId;
                        addObj.chatset_title = getDefaultTitle(chatType, inx);
                        addObj.chatset_type = chatType;
                        addObj.chatset_isgrouptrans = saveInfo.chatset_isgrouptrans;
                        addObj.chatset_isopen = saveInfo.chatset_isopen;
                        addObj.chatset_accountid = saveInfo.chatset_accountid;
                        addObj.chatset_platform = saveInfo.chatset_platform;
                        addObj.chatset_selflang = saveInfo.chatset_selflang;
                        addObj.chatset_selfcolor = saveInfo.chatset_selfcolor;
                        addObj.chatset_targetlang = saveInfo.chatset_targetlang;
                        addObj.chatset_targetcolor = saveInfo.chatset_targetcolor;
                        addObj.chatset_isproxy = saveInfo.chatset_isproxy;
                        addObj.chatset_proxytype = saveInfo.chatset_proxytype;
                        addObj.chatset_proxyhost = saveInfo.chatset_proxyhost;
                        addObj.chatset_proxyport = saveInfo.chatset_proxyport;
                        addObj.chatset_proxyusername = saveInfo.chatset_proxyusername;
                        addObj.chatset_proxypassword = saveInfo.chatset_proxypassword;
                        addObj.chatset_inx = inx;
                        // The timestamp uses local time, as do the other writes in this class.
                        addObj.chatset_updatetime = DateTime.Now;

                        // getLastInx and getDefaultTitle read through their own contexts; only
                        // this context holds the new row until SaveChanges.
                        dbContext.Add(addObj);
                        saveRtn = dbContext.SaveChanges();
                    }
                    else
                    {                       
                        // Every editable field is overwritten with saveInfo's values, including
                        // empty ones, and the owner is set to the current user; the stored index
                        // is kept.
                        newId = long.Parse(saveInfo.chatset_id);

                        //取得原来的数据
                        var oldInfo = dbContext.tbl_chatset.Find(newId);
                        // When no row has this id, saveRtn stays 0 and the caller gets "save
                        // fail!" with an empty chatsetid.
                        if (oldInfo != null)
                        {
                            // The old title is kept before it is overwritten so the rename check
                            // below can compare the two after the save.
                            string oldName = oldInfo.chatset_title;   //原始标题名

                            oldInfo.chatset_groupid = saveInfo.chatset_groupid;
                            oldInfo.chatset_uid = userId;
                            oldInfo.chatset_title = saveInfo.chatset_title;
                            oldInfo.chatset_type = saveInfo.chatset_type;
                            oldInfo.chatset_isgrouptrans = saveInfo.chatset_isgrouptrans;
                            oldInfo.chatset_isopen = saveInfo.chatset_isopen;
                            oldInfo.chatset_accountid = saveInfo.chatset_accountid;
                            oldInfo.chatset_platform = saveInfo.chatset_platform;
                            oldInfo.chatset_selflang = saveInfo.chatset_selflang;
                            oldInfo.chatset_selfcolor = saveInfo.chatset_selfcolor;
                            oldInfo.chatset_targetlang = saveInfo.chatset_targetlang;
                            oldInfo.chatset_targetcolor = saveInfo.chatset_targetcolor;
                            oldInfo.chatset_isproxy = saveInfo.chatset_isproxy;
                            oldInfo.chatset_proxytype = saveInfo.chatset_proxytype;
                            oldInfo.chatset_proxyhost = saveInfo.chatset_proxyhost;
                            oldInfo.chatset_proxyport = saveInfo.chatset_proxyport;
                            oldInfo.chatset_proxyusername = saveInfo.chatset_proxyusername;
                            oldInfo.chatset_proxypassword = saveInfo.chatset_proxypassword;
                            oldInfo.chatset_updatetime = DateTime.Now;

                            // Find returned a tracked entity, so this Update call only confirms
                            // the Modified state before SaveChanges.
                            dbContext.Update(oldInfo);
                            saveRtn = dbContext.SaveChanges();


                            //判断是否存在标题改动
                            if (saveRtn>0)
                            {
                                // A rename is passed on to CommentHelper.updateChatsetName only
                                // after the save wrote rows. The comparison is exact, so a change
                                // in letter case alone counts as a rename.
                                if (oldName!= saveInfo.chatset_title)
                                {
                                    CommentHelper commentHelper=new CommentHelper();
                                    commentHelper.updateChatsetName(newId, userId,saveInfo.chatset_title);

                                }
                            }


                        }
                    }
                }

                // saveRtn is the row count from whichever branch ran; 0 covers a failed insert, a
                // failed update and a missing row alike.
                if (saveRtn > 0)
                {
                    rtnObj.success = true;
                    rtnObj.chatsetid = newId.ToString();
                    rtnObj.message = "success!";
                }
                else
                {
                    rtnObj.success = false;
                    // On failure chatsetid is an empty string, not the id that was requested.
                    rtnObj.chatsetid = string.Empty;
                    rtnObj.message = "save fail!";
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatSetBaseInfo error!");
                // Unlike the proxy and language updates, this path hides the exception text from
                // the caller.
                return new ChatSetSaveResponse() { success = false, message = "保存失败，请重试！如重复出现，可联系在线客服。" };
            }
        }

        //更新代理设置
        public ChatSetSaveResponse saveChatSetProxyInfo(ChatSetProxyObj saveInfo)
        {
            // Updates only the six proxy fields and the timestamp of an existing row, and every
            // other column keeps its stored value. A non-numeric chatset_id makes long.Parse throw
            // inside this try, and the error path returns the exception's own message.
            try
            {
                var rtnObj = new ChatSetSaveResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                int saveRtn = 0;
                long newId = 0;

                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    //更新原数据信息

                    newId = long.Parse(saveInfo.chatset_id);

                    //取得原来的数据
                    var oldInfo = dbContext.tbl_chatset.Find(newId);
                    // A missing row leaves saveRtn at 0, which produces the retry message below
                    // with an empty chatsetid.
                    if (oldInfo != null)
                    {
                    
                        oldInfo.chatset_isproxy = saveInfo.chatset_isproxy;
                        oldInfo.chatset_proxytype = saveInfo.chatset_proxytype;
                        oldInfo.chatset_proxyhost = saveInfo.chatset_proxyhost;
                        oldInfo.chatset_proxyport = saveInfo.chatset_proxyport;
                        oldInfo.chatset_proxyusername = saveInfo.chatset_proxyusername;
                        oldInfo.chatset_proxypassword = saveInfo.chatset_proxypassword;
                        oldInfo.chatset_updatetime = DateTime.Now;

                        dbContext.Update(oldInfo);
                        // Only this branch writes; with no row found, the context is disposed
                        // without a save.
                        saveRtn = dbContext.SaveChanges();
                    }
                    
                         
                }

                if (saveRtn > 0)
                {
                    rtnObj.success = true;
                    rtnObj.chatsetid = newId.ToString();
                    rtnObj.message = "success!";
                }
                else
                {
                    rtnObj.success = false;
                    rtnObj.chatsetid = string.Empty;
                    rtnObj.message = "更新失败,请重试。";
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatSetProxyInfo error!");
                // Here the raw exception message is returned to the caller instead of the fixed
                // text used by saveChatSetBaseInfo.
                return new ChatSetSaveResponse() { success = false, message = ex.Message };
            }
        }

        //更新语言设置
        public ChatSetSaveResponse saveChatSetLangInfo(ChatSetLangObj saveInfo)
        {
            // Updates the title, the two language values, the two colour values and the timestamp
            // of an existing row. A title changed here is written straight to the row, without the
            // CommentHelper rename step that saveChatSetBaseInfo runs.
            try
            {
                var rtnObj = new ChatSetSaveResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                int saveRtn = 0;
                long newId = 0;

                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    //更新原数据信息

                    newId = long.Parse(saveInfo.chatset_id);

                    //取得原来的数据
                    var oldInfo = dbContext.tbl_chatset.Find(newId);
                    // The parse and the lookup happen inside the try, so a bad id and a database
                    // error both end in the catch with the exception message.
                    if (oldInfo != null)
                    {
                        oldInfo.chatset_title= saveInfo.chatset_title;
                        oldInfo.chatset_selflang = saveInfo.chatset_selflang;
                        oldInfo.chatset_selfcolor = saveInfo.chatset_selfcolor;
                        oldInfo.chatset_targetlang = saveInfo.chatset_targetlang;
                        oldInfo.chatset_targetcolor = saveInfo.chatset_targetcolor;
                        oldInfo.chatset_updatetime = DateTime.Now;

                        dbContext.Update(oldInfo);
                        saveRtn = dbContext.SaveChanges();
                    }
                }

                if (saveRtn > 0)
                {
                    rtnObj.success = true;
                    rtnObj.chatsetid = newId.ToString();
                    rtnObj.message = "success!";
                }
                else
                {
                    rtnObj.success = false;
                    rtnObj.chatsetid = string.Empty;
                    rtnObj.message = "更新失败,请重试。";
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatSetLangInfo error!");
                return new ChatSetSaveResponse() { success = false, message = ex.Message };
            }
        }

        /// <summary>
        /// 新增自定义web聊天窗口(无proxy信息)
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="chatName"></param>
        /// <param name="chatUrl"></param>
        /// <returns></returns>
        public bool addChatWebInfo(string groupId,string chatName,string chatUrl)
        {
            // Inserts a custom web entry that holds a title, URL, group, owner and index; the
            // type, language, platform and account fields are not set. Its index continues the
            // same per-user sequence as generated entries. Any failure, including a non-numeric
            // groupId, is logged and reported only as false.
            try
            {
                bool rtn = false;
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                long newId = 0;

                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    // getLastInx opens its own context; this context is used only for the insert
                    // below.
                    int inx = getLastInx(userId) + 1;

                  
                    newId = getDbUtil().buildNewId();
                    ChatsetEntity addObj = new ChatsetEntity();
                    addObj.chatset_id = newId;
                    addObj.chatset_groupid = long.Parse(groupId);
                    addObj.chatset_uid = userId;
                    // chatset_iscustom marks this row as a web entry; countChatset leaves such
                    // rows out of its totals.
                    addObj.chatset_iscustom = true;
                    addObj.chatset_title = chatName;
                    addObj.chatset_url = chatUrl;
                    addObj.chatset_isproxy = false;
                    addObj.chatset_inx = inx;
                    addObj.chatset_updatetime = DateTime.Now;

                    dbContext.Add(addObj);
                    // Success means SaveChanges wrote at least one row; the new id is not returned
                    // to the caller.
                    if (dbContext.SaveChanges() > 0)
                    {
                        rtn = true;
                    }
                }


                return rtn;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatWebInfo error!");
                return false;
            }
            
        }
        /// <summary>
        /// 获得聊天标题（Control出发）
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public string getChatSetTitle(long chatsetId)
        {
            // Returns an empty string when the id is not found. There is no catch, so database
            // errors reach the caller.
            string rtn = string.Empty;
            using (ChatsetContext dbContext=new ChatsetContext())
            {
                var model=dbContext.tbl_chatset.Find(chatsetId);

                if(model is not null)
                {
                    rtn=model.chatset_title;
                }
            }
            return rtn;
        }

        /// <summary>
        /// 设置聊天标题(Control触发)
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <param name="chatTitle"></param>
        /// <returns></returns>
        public bool setChatSetTitle(long chatsetId,string chatTitle)
        {
            // A null or empty title returns false without opening a context. Once the row is
            // found, the result is true whatever row count SaveChanges reports.
            bool rtn = false;
            if (!string.IsNullOrEmpty(chatTitle))
            {
                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    var model = dbContext.tbl_chatset.Find(chatsetId);

                    if (model is not null)
                    {
                        model.chatset_title = chatTitle;
                        dbContext.Update(model);
                        dbContext.SaveChanges();
                        rtn = true;
                    }                 
                }
            }
            return rtn;
           
        }

            /// <summary>
            /// 获得聊天设置
            /// </summary>
            /// 
            /// <returns></returns>
            public ChatSetInfoResponse getChatSetInfo(string chatsetId)
        {
            // The row must exist and belong to the current user. Otherwise success is false, the
            // message keeps its initial failure text, and info holds an empty ChatSetObj rather
            // than null.
            try
            {
                var rtnObj = new ChatSetInfoResponse();
                bool isOk = false;
                string msg="获得信息失败!";
                ChatSetObj chatInfo = new ChatSetObj();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                // A non-numeric id throws here and is logged with the id in the message.
                long id = long.Parse(chatsetId);
                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    var model = dbContext.tbl_chatset.Find(id);
                    if (model is not null)
                    {
                        // Ownership is checked after the lookup by primary key, so another user's
                        // row is reported the same way as a missing one.
                        if (userId == model.chatset_uid)
                        {
                            // The id sent back is the caller's original string, and the group id
                            // is converted to a string for the response object.
                            chatInfo.chatset_id = chatsetId;
                            chatInfo.chatset_uid = userId;
                            chatInfo.chatset_groupid = model.chatset_groupid.ToString();
                            chatInfo.chatset_iscustom = model.chatset_iscustom;
                            chatInfo.chatset_title = model.chatset_title;
                            chatInfo.chatset_url = model.chatset_url;
                            chatInfo.chatset_type = model.chatset_type;
                            chatInfo.chatset_title = model.chatset_title;
                            chatInfo.chatset_isgrouptrans = model.chatset_isgrouptrans;
                            chatInfo.chatset_iscomment = model.chatset_iscomment;
                            chatInfo.chatset_isopen = model.chatset_isopen;
                            chatInfo.chatset_accountid = model.chatset_accountid;
                            chatInfo.chatset_platform = model.chatset_platform;
                            chatInfo.chatset_selflang = model.chatset_selflang;
                            chatInfo.chatset_selfcolor = model.chatset_selfcolor;
                            chatInfo.chatset_targetlang = model.chatset_targetlang;
                            chatInfo.chatset_targetcolor = model.chatset_targetcolor;
                            chatInfo.chatset_isproxy = model.chatset_isproxy;
                            chatInfo.chatset_proxytype = model.chatset_proxytype;
                            chatInfo.chatset_proxyhost = model.chatset_proxyhost;
                            chatInfo.chatset_proxyport = model.chatset_proxyport;
                            chatInfo.chatset_proxyusername = model.chatset_proxyusername;
                            chatInfo.chatset_proxypassword = model.chatset_proxypassword;
                            chatInfo.chatset_updatetime = model.chatset_updatetime;
                            isOk = true;
                            msg = "success";
                        }
                    }
                }

                rtnObj.success = isOk;
                rtnObj.message = msg;
                rtnObj.info = chatInfo;

                return rtnObj;
                
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getChatSetInfo(" + chatsetId + ") error!");
                // On an exception info is not set, unlike the not-found path, which returns an
                // empty ChatSetObj.
                return new ChatSetInfoResponse() { success = false, message = "获取信息失败，请重试！如重复出现，可联系在线客服。" };
            }
        }

        /// <summary>
        /// 删除聊天设置
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public BoolResponse delChatSetInfo(string chatsetId)
        {           
             // ExecuteDelete sends one DELETE to the database without loading the row, and the
             // owner filter means a row owned by another user is not deleted. When nothing
             // matches, result and message keep the values a new BoolResponse starts with.
             try
            {
                var rtnObj = new BoolResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;

                // A non-numeric id throws here and is caught below, so the caller gets the
                // delete-failure message.
                long chatsetid = long.Parse(chatsetId);

                using (ChatsetContext dbContext=new ChatsetContext())
                {
                    int itemNum = dbContext.tbl_chatset.Where(
                        t => t.chatset_id== chatsetid
                        && t.chatset_uid == userId
                        ).ExecuteDelete();
                    if(itemNum>0)
                    {
                        rtnObj.result = true;
                        rtnObj.message = "success";
                    }
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getChatSetInfo(" + chatsetId + ") error!");
                return new BoolResponse() { result = false, message = "删除失败，请重试！如重复出现，可联系在线客服。" };
            }
        }

        /// <summary>
        /// 获得新聊天包含的选项
        /// </summary>
        /// <returns></returns>
        public List<ComboOption> getChatTypeOptions()
        {
            // Builds the list of entry types in display order. The first option has an empty Value
            // and serves as a placeholder, so an empty selection means nothing was chosen. Each
            // other Value is the key stored in chatset_type and matched by getTitlePrev.
            List<ComboOption> rtnObj = new List<ComboOption>();

            ComboOption obj0 = new ComboOption();
            // The placeholder's empty Value, passed on as a type, would hit the default case in
            // getTitlePrev and give a CHAT_ title.
            obj0.Value = string.Empty;
            obj0.Text = "选择聊天工具";
            rtnObj.Add(obj0);

            //telegram K版
            ComboOption obj01 = new ComboOption();
            obj01.Value = "telegram_k";
            obj01.Text = "Telegram(WebK)";
            rtnObj.Add(obj01);

            ComboOption obj99 = new ComboOption();
            obj99.Value = "telegram_a";
            obj99.Text = "Telegram(WebA)";
            rtnObj.Add(obj99);


            ComboOption obj1 = new ComboOption();
            obj1.Value = "whatsapp";
            obj1.Text = "WhatsApp";
            rtnObj.Add(obj1);

            ComboOption obj111 = new ComboOption();
            obj111.Value = "line";
            obj111.Text = "LINE";
            rtnObj.Add(obj111);

            ComboOption obj1111 = new ComboOption();
            obj1111.Value = "linebiz";
            obj1111.Text = "LINE企业版";
            rtnObj.Add(obj1111);

            ComboOption obj5 = new ComboOption();
            obj5.Value = "facebook";
            obj5.Text = "Facebook";
            rtnObj.Add(obj5);

            ComboOption obj55 = new ComboOption();
            obj55.Value = "fbbiz";
            obj55.Text = "Facebook粉丝页";
            rtnObj.Add(obj55);

            ComboOption obj4 = new ComboOption();
            obj4.Value = "messenger";
            obj4.Text = "Messenger";
            rtnObj.Add(obj4);

       


            ComboOption obj3 = new ComboOption();
            obj3.Value = "twitter";
            obj3.Text = "Twitter/X";
            rtnObj.Add(obj3);

            ComboOption obj2 = new ComboOption();
            obj2.Value = "instagram";
            obj2.Text = "Instagram";
            rtnObj.Add(obj2);

            ComboOption obj22 = new ComboOption();
            obj22.Value = "tiktok";
            obj22.Text = "TikTok";
            rtnObj.Add(obj22);


            ComboOption obj111111 = new ComboOption();
            obj111111.Value = "googlevoice";
            obj111111.Text = "GoogleVoice";
            rtnObj.Add(obj111111);


            ComboOption obj11111 = new ComboOption();
            obj11111.Value = "zalo";
            obj11111.Text = "Zalo";
            rtnObj.Add(obj11111);

            ComboOption obj111111111 = new ComboOption();
            obj111111111.Value = "botim";
            obj111111111.Text = "Botim";
            rtnObj.Add(obj111111111);


            
            // From here on the options add the extMsg suffix to their display text only; their
            // Value keys have no suffix.
            string extMsg = "(仅多开)";
            ComboOption obj36 = new ComboOption();
            obj36.Value = "linkedin";
            obj36.Text = "LinkedIn"+ extMsg;
            rtnObj.Add(obj36);

            ComboOption obj37 = new ComboOption();
            obj37.Value = "badoo";
            obj37.Text = "BADOO" + extMsg;
            rtnObj.Add(obj37);

            ComboOption obj38 = new ComboOption();
            obj38.Value = "bumble";
            obj38.Text = "Bumble" + extMsg;
            rtnObj.Add(obj38);

            ComboOption obj39 = new ComboOption();
            obj39.Value = "textnow";
            obj39.Text = "TextNow" + extMsg;
            rtnObj.Add(obj39);



            ComboOption obj40 = new ComboOption();
            obj40.Value = "tinder";
            obj40.Text = "Tinder" + extMsg;
            rtnObj.Add(obj40);

            ComboOption obj3333 = new ComboOption();
            obj3333.Value = "phound";
            obj3333.Text = "Phound" + extMsg;
            rtnObj.Add(obj3333);

            // Object initialisers here build the same kind of entry as the longer statements
            // above.
            rtnObj.Add(new ComboOption { Value = "discord", Text = "Discord" + extMsg });

            rtnObj.Add(new ComboOption { Value = "skype", Text = "Skype" + extMsg });

            rtnObj.Add(new ComboOption { Value = "quora", Text = "Quora" + extMsg });

            rtnObj.Add(new ComboOption { Value = "bip", Text = "Bip" + extMsg });

            rtnObj.Add(new ComboOption { Value = "secret", Text = "Secret" + extMsg });

            rtnObj.Add(new ComboOption { Value = "okcupid", Text = "OkCupid" + extMsg });

            rtnObj.Add(new ComboOption { Value = "vk", Text = "VK" + extMsg });


            rtnObj.Add(new ComboOption { Value = "snapchat", Text = "Snapchat" + extMsg });

            rtnObj.Add(new ComboOption { Value = "slack", Text = "Slack" + extMsg });

            rtnObj.Add(new ComboOption { Value = "openphone", Text = "OpenPhone" + extMsg });

            rtnObj.Add(new ComboOption { Value = "pingme", Text = "PingMe" + extMsg });

            rtnObj.Add(new ComboOption { Value = "textfree", Text = "TextFree" + extMsg });

            return rtnObj;
        }

        /// <summary>
        /// 获得默认名称前缀
        /// </summary>
        /// <param name="chatsetType"></param>
        /// <returns></returns>
        private string getTitlePrev(string chatsetType)
        {
            // Maps a type key to the prefix of generated titles. Matching is exact and
            // case-sensitive, so a key that differs only in case, an empty key or a null key all
            // fall to the default CHAT_ prefix. The switch also has cases for two keys that
            // getChatTypeOptions does not offer.
            string titlePrev = string.Empty;
            switch (chatsetType)
            {
                case "wechat":
                    titlePrev = "微信_";
                    break;
                case "telegram_k":
                    titlePrev = "Telegram(WebK)_";
                    break;
                case "telegram_a":
                    titlePrev = "Telegram(WebA)_";
                    break;
                case "whatsapp":
                    titlePrev = "WhatsApp" + "_";
                    break;
                case "instagram":
                    titlePrev = "Instagram" + "_";
                    break;
                case "facebook":
                    titlePrev = "Facebook" + "_";
                    break;
                case "fbbiz":
                    titlePrev = "Facebook粉丝版" + "_";
                    break;
                case "messenger":
                    titlePrev = "Messenger" + "_";
                    break;
                case "twitter":
                    titlePrev = "X/Twitter" + "_";
                    break;
                case "line":
                    titlePrev = "LINE" + "_";
                    break;
                case "linebiz":
                    titlePrev = "Line企业版" + "_";
                    break;
                case "zalo":
                    titlePrev = "Zalo" + "_";
                    break;
                case "tiktok":
                    titlePrev = "TikTok" + "_";
                    break;
                case "googlevoice":
                    titlePrev = "GoogleVoice" + "_";
                    break;
                case "botim":
                    titlePrev = "Botim" + "_";
                    break;
                case "linkedin":
                    titlePrev = "LinkedIn" + "_";
                    break;
                case "badoo":
                    titlePrev = "BADOO" + "_";
                    break;
                case "bumble":
                    titlePrev = "Bumble" + "_";
                    break;
                case "textnow":
                    titlePrev = "TextNow" + "_";
                    break;
                case "tinder":
                    titlePrev = "Tinder" + "_";
                    break;
                case "phound":
                    titlePrev = "Phound" + "_";
                    break;
                case "discord":
                    titlePrev = "Discord" + "_";
                    break;
                case "skype":
                    titlePrev = "Skype" + "_";
                    break;
                case "quora":
                    titlePrev = "Quora" + "_";
                    break;
                case "bip":
                    titlePrev = "Bip" + "_";
                    break;
                case "secret":
                    titlePrev = "Secret" + "_";
                    break;
                case "okcupid":
                    titlePrev = "OkCupid" + "_";
                    break;
                case "vk":
                    titlePrev = "VK" + "_";
                    break;
                case "snapchat":
                    titlePrev = "Snapchat" + "_";
                    break;
                case "slack":
                    titlePrev = "slack" + "_";
                    break;
                case "openphone":
                    titlePrev = "OpenPhone" + "_";
                    break;
                case "pingme":
                    titlePrev = "PingMe" + "_";
                    break;
                case "textfree":
                    titlePrev = "TextFree" + "_";
                    break;
                case "teams":
                    titlePrev = "Teams" + "_";
                    break;
                default:
                    // The fallback keeps generated titles non-empty for any type key, including
                    // ones added to the options list without a case here.
                    titlePrev = "CHAT" + "_";
                    break;
            }

            return titlePrev;
        }
        /// <summary>
        /// 获取默认title
        /// </summary>
        /// <param name="chatsetType"></param>
        /// <param name="inx"></param>
        /// <returns></returns>
        public string getDefaultTitle(string chatsetType, int inx = 0)
        {
            // The title is the prefix followed by the number padded to at least three digits:
            // "CHAT_" with 7 gives CHAT_007, and with 1234 gives CHAT_1234. A positive inx is used
            // as given. Zero or a negative value triggers the same highest-index lookup as
            // getLastInx, so with a highest index of 12 the title ends in 013. Errors return an
            // empty string.
            try
            {
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;


                string titlePrev = getTitlePrev(chatsetType);

                string retTitle = string.Empty;
                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    int indexCnt = 0;
                    // saveChatSetBaseInfo always passes a positive index, so the lookup below runs
                    // only for callers that use the default argument.
                    if (inx > 0)
                    {
                        indexCnt =inx;
                    }
                    else
                    {
                        int maxInx = 0;

                        var maxObj = dbContext.tbl_chatset.AsNoTracking().Where(t => t.chatset_uid == userId)
                                             .OrderByDescending(t => t.chatset_inx)
                                             .FirstOrDefault();

                        if (maxObj != null)
                        {
                            maxInx = maxObj.chatset_inx;
                        }

                        indexCnt = maxInx + 1;
                    }

                    // The format "D3" pads with zeros but does not cut longer numbers.
                    string indexStr = indexCnt.ToString("D3");

                    retTitle = titlePrev + indexStr;

                }

                return retTitle;


            }
            catch (Exception ex)
            {
                QiLog.error(ex,"getDefaultTitle("+ chatsetType+") error!");                
                // An empty result here would be stored as the title by saveChatSetBaseInfo, since
                // it does not check the value.
                return string.Empty;
            }
        }

        /// <summary>
        /// 获得新的聊天组设定缺省信息
        /// </summary>
        /// <returns></returns>
        public ChatSetGroupNewInfoResponse getGroupDefaultInfo()
        {
            // Proposes the next group's index and title without saving anything. Ownership is by
            // chatgroup_uid, and the proposal is one above the user's highest group index.
            try
            {
                var rtnObj = new ChatSetGroupNewInfoResponse();               
                string userId=getCurrUser().getActiveCurrUser().curruser_uid;

                string prev = "分组";

                using (ChatgroupContext dbContext=new ChatgroupContext())
                {
                    // The nullable cast makes Max return null instead of throwing when the user
                    // has no groups, and ?? turns that into 0, so the first proposal gets index 1.
                    int maxInx =dbContext.tbl_chatgroup.Where(
                        t=>t.chatgroup_uid== userId
                        ).Max(t => (int?)t.chatgroup_inx) ?? 0;

                    int indexCnt = maxInx + 1;

                    // The index is converted by QiUtil.NumToChinese and appended to the fixed
                    // prefix to make the suggested title.
                    string numChinese = QiUtil.NumToChinese(indexCnt.ToString());

                    rtnObj.newtitle=prev+numChinese;
                    // newindex is what saveChatsetGroupInfo expects back as chatsetgroup_inx when
                    // the group is created.
                    rtnObj.newindex =indexCnt;
                    rtnObj.success = true;
                }


                return rtnObj;
                
            }
            catch(Exception ex)
            {
                QiLog.error(ex,"Get title error!");
                return new ChatSetGroupNewInfoResponse()
                {
                    success = false,
                    message = "Request default information error!"
                };
            }
        }

        /// <summary>
        /// 重排序Groupinx
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="groupInx"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private bool resetChatsetGroupInx(long groupId, int groupInx, string userId)
        {
            // Finds the user's other groups that share groupInx with the given group and moves
            // each of them up by one, saving after every row. The query loads only rows with
            // exactly that index, so each loaded row passes the comparison and is incremented;
            // groups already at groupInx+1 are not loaded or moved. It returns false only when an
            // exception was logged.
            try
            {
                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    int sameInxNum = dbContext.tbl_chatgroup.Where(
                        t => t.chatgroup_uid == userId
                        && t.chatgroup_id != groupId
                        && t.chatgroup_inx == groupInx
                        ).Count();
                    if (sameInxNum > 0)
                    {
                        //获得列表
                        List<ChatgroupEntity> lisObj = dbContext.tbl_chatgroup.Where(
                        t => t.chatgroup_uid == userId
                        && t.chatgroup_id != groupId
                        && t.chatgroup_inx == groupInx
                        ).OrderBy(t => t.chatgroup_inx).ToList();

                        // compareInx holds the starting index for the comparison in the loop.
                        int compareInx = groupInx;

                        foreach (var item in lisObj)
                        {
                            if (item.chatgroup_inx > compareInx)
                            {
                                break;
                            }
                            else
                            {
                                // Each row is saved on its own, so an exception part-way leaves
                                // earlier rows already moved.
                                item.chatgroup_inx = item.chatgroup_inx + 1;
                                groupInx++;

                                dbContext.Update(item);
                                dbContext.SaveChanges();
                            }
                        }

                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "resetChatsetGroupInx() error!");
                return false;
            }
        }

        /// <summary>
        /// 保存聊天应用组信息
        /// </summary>
        /// <param name="saveInfo"></param>
        /// <returns></returns>
        public ChatSetGroupSaveResponse saveChatsetGroupInfo(ChatSetGroupSaveInfo saveInfo)
        {
            // A group id of 0 means insert; any other id updates a group owned by the current
            // user. When nothing is saved, or the group is not found, success keeps the value a
            // new response starts with and groupid is unset.
            try
            {
                var rtnObj = new ChatSetGroupSaveResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;

                long groupId= saveInfo.chatsetgroup_id;

                using (ChatgroupContext dbContext=new ChatgroupContext())
                {
                    if (groupId == 0)
                    {
                        //新增
                        int indexCnt = saveInfo.chatsetgroup_inx;
                        
                        // The caller's index is used unchanged and padded to two digits: index 3
                        // gives the code CHAT_GROUP_03, and with no title given, the prefix
                        // followed by "_03". Index 123 gives "123", since "D2" does not cut
                        // digits.
                        string indexStr = indexCnt.ToString("D2");

                        string title = saveInfo.chatsetgroup_title;
                        if (string.IsNullOrEmpty(title))
                        {
                            title = "分组_" + indexStr;
                        }

                        string code = "CHAT_GROUP_" + indexStr;


                        ChatgroupEntity addObj = new ChatgroupEntity();
                        // The new id comes from buildNewId, and it is returned as a string on
                        // success.
                        addObj.chatgroup_id = getDbUtil().buildNewId();
                        addObj.chatgroup_title= title;
                        addObj.chatgroup_inx = indexCnt;
                        addObj.chatgroup_uid = userId;
                        addObj.chatgroup_code = code;
                        addObj.chatgroup_detail = saveInfo.chatsetgroup_detail;

                        addObj.chatgroup_updatetime = DateTime.Now;

                        dbContext.Add(addObj);
                        if(dbContext.SaveChanges()>0)
                        {
                            rtnObj.success = true;
                            rtnObj.groupid = addObj.chatgroup_id.ToString();
                        }



                    }
                    else
                    {
                        //修改
                        var saveObj = dbContext.tbl_chatgroup.Where(
                            t => t.chatgroup_id == groupId
                            && t.chatgroup_uid == userId
                            ).FirstOrDefault();
                        // On update, only a non-empty title or detail overwrites the stored value,
                        // so an empty string cannot clear either one; index and code are never
                        // changed here.
                        if (saveObj != null)
                        {
                            if (!string.IsNullOrEmpty(saveInfo.chatsetgroup_title))
                            {
                                saveObj.chatgroup_title = saveInfo.chatsetgroup_title;
                            }
                            if (!string.IsNullOrEmpty(saveInfo.chatsetgroup_title))
                            {
                                saveObj.chatgroup_title = saveInfo.chatsetgroup_title;
                            }
                            if (!string.IsNullOrEmpty(saveInfo.chatsetgroup_detail))
                            {
                                saveObj.chatgroup_detail = saveInfo.chatsetgroup_detail;
                            }

                            saveObj.chatgroup_updatetime = DateTime.Now;

                            dbContext.Update(saveObj);
                            // The response's groupid echoes the id that was passed in.
                            if(dbContext.SaveChanges()>0)
                            {
                                rtnObj.success = true;
                                rtnObj.groupid = groupId.ToString();
                            }
                        }
                    }

                  
                }

                return rtnObj;

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get default group info error!");
                return new ChatSetGroupSaveResponse()
                {
                    success = false,
                    message = "Request default information error!"
                };
            }
        }

        /// <summary>
        /// 获得聊天组如果ChatGroup信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public ChatSetGroupInfoResponse getGroupInfo(long groupId)
        {
            // Filters by both id and owner, so another user's group looks the same as a missing
            // one: success keeps its default and the other fields stay unset. saveChatSetInfo
            // relies on this to reject adds to such groups.
            try
            {
                var rtnObj = new ChatSetGroupInfoResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                                               
                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    var model=dbContext.tbl_chatgroup.Where(
                        t => t.chatgroup_id == groupId
                        && t.chatgroup_uid == userId
                        ).FirstOrDefault();
                    
                    // chatsetgroup_inx is copied as a number, while the id is returned as a
                    // string.
                    if (model!=null)
                    {
                        rtnObj.success = true;

                        rtnObj.chatsetgroup_id = model.chatgroup_id.ToString();
                        rtnObj.chatsetgroup_inx = model.chatgroup_inx;
                        rtnObj.chatsetgroup_title = model.chatgroup_title;
                        rtnObj.chatsetgroup_code= model.chatgroup_code;
                        rtnObj.chatsetgroup_detail= model.chatgroup_detail;
                    }
                   
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group info error!");
                return new ChatSetGroupInfoResponse()
                {
                    success = false,
                    message = "Request information error!"
                };
            }
        }

        /// <summary>
        /// 获得ChatGroup列表
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<ChatSetObj> getGroupChatsetList(long groupId,string userId="")
        {
            // An empty userId falls back to the current user; list builders that already have the
            // id pass it in. Rows are ordered by chatset_id. Errors are logged and return an empty
            // list, which a caller cannot tell apart from an empty group.
            try
            {
                if (string.IsNullOrEmpty(userId))
                {
                    userId=getCurrUser().getActiveCurrUser().curruser_uid;
                }

                List<ChatSetObj> list = new List<ChatSetObj>();

                using(ChatsetContext dbContext=new ChatsetContext())
                {

                    var chklist=dbContext.tbl_chatset.AsNoTracking().Where(
                        t=>t.chatset_uid==userId 
                        && t.chatset_groupid==groupId
                        );
                    if (chklist != null)
                    {
                        // ToList runs the query once, and the loop then maps the loaded rows
                        // inside the same context.
                        var rtnList= dbContext.tbl_chatset.AsNoTracking().Where(
                       t => t.chatset_uid == userId
                       && t.chatset_groupid == groupId
                       ).OrderBy(t => t.chatset_id).ToList();
                        foreach (var item in rtnList)
                        {
                            // Only summary fields are copied; the language, colour, account,
                            // platform and proxy detail fields stay unset, and getChatSetInfo is
                            // the method that returns them.
                            ChatSetObj obj = new ChatSetObj();
                            obj.chatset_id = item.chatset_id.ToString();
                            obj.chatset_uid = item.chatset_uid;
                            obj.chatset_iscustom = item.chatset_iscustom;
                            obj.chatset_title = item.chatset_title;
                            obj.chatset_url = item.chatset_url;
                            obj.chatset_type = item.chatset_type;
                            obj.chatset_isgrouptrans = item.chatset_isgrouptrans;
                            obj.chatset_isopen = item.chatset_isopen;
                            obj.chatset_isproxy = item.chatset_isproxy;
                            obj.chatset_updatetime = item.chatset_updatetime;

                            list.Add(obj);
                        }
                    }
                   

                }

                return list;


            }
            catch(Exception ex)
            {
                QiLog.error(ex, "getGroupChatsetList(" + groupId.ToString() + "," + userId + ") is error,return empty list");
                return new List<ChatSetObj>();
            }
           
        }

        /// <summary>
        /// 获得聊天组包含信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public ChatSetGroupAllInfoResponse getGroupAllInfo(string groupId)
        {
            // groupId is parsed both in the group filter and for the item list, so a non-numeric
            // id ends in the catch. The entries are loaded through getGroupChatsetList with a
            // separate context, and only when the group exists and belongs to the user.
            try
            {
                var rtnObj = new ChatSetGroupAllInfoResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;

                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    var model = dbContext.tbl_chatgroup.AsNoTracking().Where(
                        t => t.chatgroup_id == long.Parse(groupId)
                        && t.chatgroup_uid == userId
                        ).FirstOrDefault();

                    if (model != null)
                    {
                        rtnObj.success = true;

                        rtnObj.chatsetgroup_id = model.chatgroup_id.ToString();
                        rtnObj.chatsetgroup_inx = model.chatgroup_inx;
                        rtnObj.chatsetgroup_title = model.chatgroup_title;
                        rtnObj.chatsetgroup_inx = model.chatgroup_inx;
                        rtnObj.chatsetgroup_code = model.chatgroup_code;
                        rtnObj.chatsetgroup_detail = model.chatgroup_detail;

                        // Passing userId avoids a second lookup of the current user inside
                        // getGroupChatsetList.
                        rtnObj.chatsetitems = getGroupChatsetList(long.Parse(groupId),userId);
                    }
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group info error!");
                return new ChatSetGroupAllInfoResponse()
                {
                    success = false,
                    message = "Request information error!"
                };
            }
        }


        /// <summary>
        /// 建立缺省的ChatGroup信息
        /// </summary>
        /// <returns></returns>
        private void buildDefaultChatGroup(string userId)
        {
            // Seeds nine groups, indexed 1 through 9, only when the user has none at all; a user
            // with even one group gets nothing added. Exceptions are not caught here and reach the
            // calling method's catch.
            using (ChatgroupContext dbContext = new ChatgroupContext())
            {
                int chkNum = dbContext.tbl_chatgroup.Where(t => t.chatgroup_uid == userId).Count();
                if (chkNum == 0)
                {
                    //建立新的

                    for (int i = 1; i <= 9; i++)
                    {
                        // Titles and codes use the two-digit index, so index 4 gives the code
                        // CHAT_GROUP_04 and the title prefix plus "_04".
                        ChatgroupEntity addObj = new ChatgroupEntity();
                        addObj.chatgroup_id = getDbUtil().buildNewId();
                        addObj.chatgroup_uid = userId;
                        string numStr = i.ToString("D2");
                        addObj.chatgroup_title = "分组_" + numStr;
                        addObj.chatgroup_inx = i;
                        addObj.chatgroup_code = "CHAT_GROUP_" + numStr;
                        addObj.chatgroup_detail = string.Empty;
                        addObj.chatgroup_updatetime = DateTime.Now;
                        dbContext.Add(addObj);
                    }
                    // All nine rows are written by this one SaveChanges.
                    dbContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// 获得聊天组列表
        /// </summary>
        /// <returns></returns>
        public ChatSetGroupListResponse getChatsetGroupList()
        {
            // Seeding runs before the read, so a user with no groups gets the nine defaults in the
            // returned list.
            try
            {
                var rtnObj = new ChatSetGroupListResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                //建立默认的分组信息
                buildDefaultChatGroup(userId);

                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    List<ChatSetGroupInfoObj> list = new List<ChatSetGroupInfoObj>();

                    //获得信息
                    var groupList = dbContext.tbl_chatgroup.AsNoTracking().Where(
                        t => t.chatgroup_uid == userId
                        ).OrderBy(t => t.chatgroup_inx).ToList();
                    if (groupList.Count() > 0)
                    {
                        foreach (var item in groupList)
                        {
                            ChatSetGroupInfoObj obj = new ChatSetGroupInfoObj();
                            long groupId = item.chatgroup_id;
                            obj.chatsetgroup_id = groupId.ToString();
                            obj.chatsetgroup_title = item.chatgroup_title;
                            obj.chatsetgroup_inx = item.chatgroup_inx;
                            obj.chatsetgroup_code = item.chatgroup_code;
                            obj.chatsetgroup_detail = item.chatgroup_detail;

                            // Each group's entries are loaded by a separate getGroupChatsetList
                            // call with its own context, so the number of queries grows with the
                            // number of groups.
                            obj.chatsetitems = getGroupChatsetList(groupId, userId);
                            list.Add(obj);
                        }
                    }


                    // success is true even for an empty list; only an exception sets it to false.
                    rtnObj.success = true;
                    rtnObj.items = list;
                }

                return rtnObj;

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group list error!");
                return new ChatSetGroupListResponse()
                {
                    success = false,
                    message = "Get group list error!"
                };
            }
        }

        /// <summary>
        /// 获得ChatGroup选项列表
        /// </summary>
        /// <returns></returns>
        public List<ComboOption> getGroupComboOptions(bool isAddNum=false)
        {
            // Seeds the default groups the same way getChatsetGroupList does, then lists groups in
            // index order with the group id as Value.
            try
            {
                var rtnObj = new List<ComboOption>();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                //建立默认的分组信息
                buildDefaultChatGroup(userId);

                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    //获得列表信息
                    var groupList = dbContext.tbl_chatgroup.AsNoTracking().Where(
                        t => t.chatgroup_uid == userId
                        ).OrderBy(t => t.chatgroup_inx).ToList();
                    if (groupList.Count() > 0)
                    {
                        foreach (var item in groupList)
                        {
                            ComboOption obj = new ComboOption();
                            string numTitle = item.chatgroup_inx.ToString("D2");
                            obj.Value = item.chatgroup_id.ToString();
                            // Display text is the two-digit index, a colon and the title, for
                            // example "03:Work".
                            string itemTitle = numTitle + ":" + item.chatgroup_title;
                            if (isAddNum) {
                                int chatNum = getGroupChatsetNums(item.chatgroup_id);
                                // With isAddNum, the entry count and the limit are appended in
                                // parentheses with a space on each side, as in "03:Work (4/limit)
                                // ", using one count query per group.
                                itemTitle +=string.Format(" ({0}/{1}) ", chatNum.ToString(), QiGlobal.MAX_CHAT_NUM.ToString());
                                
                            }                         
                            obj.Text = itemTitle;
                            rtnObj.Add(obj);
                        }
                    }
                }

                return rtnObj;
            }catch(Exception ex)
            {
                QiLog.error(ex, "getGroupComboOptions() error!");
                return new List<ComboOption>();
            }
        }

        /// <summary>
        /// 删除聊天分组
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public BoolResponse delChatSetGroupInfo(string groupId)
        {
            // Deletes the group row first, and only when that removed something deletes the user's
            // entries in the group. The two ExecuteDelete calls run in separate contexts and are
            // not wrapped in one transaction, so each commits on its own. On success the message
            // keeps its default.
            try
            {
                var rtnObj = new BoolResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    int itemNum = dbContext.tbl_chatgroup.Where(
                        t => t.chatgroup_id == long.Parse(groupId)
                        && t.chatgroup_uid == userId
                        ).ExecuteDelete();
                    if (itemNum > 0)
                    {
                        rtnObj.result = true;

                        //删除组下的所有明细
                        using (ChatsetContext dbContext1 = new ChatsetContext())
                        {
                            // The owner filter is repeated here, so only the current user's
                            // entries in that group are removed.
                            dbContext1.tbl_chatset.Where(
                            t => t.chatset_groupid == long.Parse(groupId)
                            && t.chatset_uid == userId
                            ).ExecuteDelete();
                        }
                        
                    }
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "delChatSetGroupInfo(" + groupId + ") error!");
                return new BoolResponse() { result = false, message = "删除失败，请重试！如重复出现，可联系在线客服。" };
            }

        }

        /// <summary>
        /// 更新聊天信息时，变更分组下拉内容
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public ChatSetGroupComboStoreResponse getChatSetChgGroupStore(string chatsetId)
        {
            // Lists every group of the current user except the one the entry is in now, in index
            // order. success becomes true only when the entry is found, even if the list is empty
            // because the user has a single group.
            try
            {
                var rtnObj = new ChatSetGroupComboStoreResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;

                long groupId = 0;
                using (ChatsetContext dbContext=new ChatsetContext())
                {
                    // A non-numeric chatsetId throws here and ends in the catch with the
                    // list-failure message.
                    var oModel = dbContext.tbl_chatset.Find(long.Parse(chatsetId));
                    if (oModel != null)
                    {
                        groupId = oModel.chatset_groupid;

                        List<ChatSetGroupComboStoreItem> targetStore = new List<ChatSetGroupComboStoreItem>();

                        using (ChatgroupContext dbContext1 = new ChatgroupContext())
                        {
                            // The entry's current group is left out, so the list holds only groups
                            // it can move to.
                            var groupList = dbContext1.tbl_chatgroup.AsNoTracking().Where(
                           t => t.chatgroup_id != groupId
                           && t.chatgroup_uid == userId
                           ).OrderBy(t => t.chatgroup_inx).ToList();
                            if(groupList.Count>0)
                            {
                                foreach(var item in groupList)
                                {
                                    ChatSetGroupComboStoreItem modelitem=new ChatSetGroupComboStoreItem();
                                    modelitem.value = item.chatgroup_id.ToString();
                                    modelitem.text = item.chatgroup_title;
                                    targetStore.Add(modelitem);
                                }
                            }

                            rtnObj.success = true;
                            rtnObj.groupstore = targetStore;
                        }


                    }
                }


                return rtnObj;


            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getChatSetChgGroupStore("+chatsetId+") error!");
                return new ChatSetGroupComboStoreResponse() { success = false, message = "获取列表失败，请重试！如重复出现，可联系在线客服。" };
            }

        }

        /// <summary>
        /// 保存修改的分组信息
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <param name="newGroupId"></param>
        /// <returns></returns>
        public BoolResponse saveChatSetChgGroupInfo(string chatsetId,string newGroupId)
        {
            // Moves an entry to another group by rewriting chatset_groupid and the timestamp. Both
            // ids are parsed with long.Parse, so a non-numeric value ends in the catch; a missing
            // entry leaves result at its default.
            try
            {
                var rtnObj = new BoolResponse();
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    var upObj = dbContext.tbl_chatset.Find(long.Parse(chatsetId));
                    if (upObj != null)
                    {
                        upObj.chatset_groupid = long.Parse(newGroupId);
                        upObj.chatset_updatetime=DateTime.Now;
                        dbContext.Update(upObj);
                        if(dbContext.SaveChanges()>0)
                        {
                            rtnObj.result = true;
                        }
                    }
                }

                return rtnObj;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "saveChatSetChgGroupInfo(" + chatsetId + ","+newGroupId+") error!");
                return new BoolResponse() { result = false, message = "变更分组失败，请重试！如重复出现，可联系在线客服。" };
            }

        }


        /// <summary>
        /// 获得聊天组个数
        /// </summary>
        /// <returns></returns>
        public int getGroupNums()
        {
            // Counts all groups of the current user, default groups included; errors are logged
            // and return 0.
            try
            {
                int rtn = 0;
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                using (ChatgroupContext dbContext = new ChatgroupContext())
                {
                    rtn = dbContext.tbl_chatgroup.Where(t => t.chatgroup_uid == userId).Count();
                }
                return rtn;

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getGroupNums() error,return 0.");
                return 0;
            }

        }

        /// <summary>
        /// 检测分组中的房间个数
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public int getGroupChatsetNums(long groupId)
        {
            // Counts the current user's entries in one group, custom web entries included.
            // saveChatSetInfo uses it for the limit check and getGroupComboOptions for the count
            // shown beside each group. Errors are logged and return 0.
            try
            {
                int rtn = 0;
                string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                using (ChatsetContext dbContext = new ChatsetContext())
                {
                    rtn = dbContext.tbl_chatset.AsNoTracking().Where(t => t.chatset_uid == userId && t.chatset_groupid==groupId).Count();
                }
                return rtn;

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getGroupNums() error,return 0.");
                return 0;
            }
        }

        /// <summary>
        /// 获得treeView节点Id信息
        /// </summary>
        /// <param name="nodeText"></param>
        /// <returns></returns>
        public List<long> getTreeNodeIds(string nodeText)
        {
            // nodeText holds titles separated by semicolons, and each piece is matched whole
            // against chatset_title. "Sales;Support" returns the ids of the user's entries titled
            // "Sales" or "Support", ordered by id. Pieces are not trimmed, so "Sales; Support"
            // looks for " Support", and several entries with one title each add an id. There is no
            // catch.
            List<long> list = new List<long>();
            string userId = getCurrUser().getActiveCurrUser().curruser_uid;
            string[] chatsetNameLists = nodeText.Split(';');

            using (ChatsetContext dbContext = new ChatsetContext())
            {
                // Contains on the array is translated by EF Core into an IN list in the SQL query.
                var rtnList= dbContext.tbl_chatset.AsNoTracking().Where(
                    t => t.chatset_uid == userId
                    &&chatsetNameLists.Contains(t.chatset_title)
                    ).OrderBy(t => t.chatset_id).ToList();
                if (rtnList.Count > 0)
                {

                    foreach (var item in rtnList)
                    {
                        list.Add(item.chatset_id);
                    }
                }

            }
                return list;
        }

        /// <summary>
        /// 获得树型结构对应节点信息
        /// </summary>
        /// <param name="chatType"></param>
        /// <returns></returns>
        public List<chatsetTreeNodeItem> getTreeNodes(string chatType)
        {
            // Returns the id and title of every entry of the current user with exactly this type,
            // ordered by id; the list is empty when there are none. There is no catch, so database
            // errors reach the caller.
            List<chatsetTreeNodeItem> list = new List<chatsetTreeNodeItem>();
            string userId = getCurrUser().getActiveCurrUser().curruser_uid;

            using (ChatsetContext dbContext = new ChatsetContext())
            {
             var rtnList=  dbContext.tbl_chatset.AsNoTracking().Where(
                    t => t.chatset_uid == userId
                    && t.chatset_type== chatType
                    ).OrderBy(t => t.chatset_id).ToList();
                if(rtnList.Count>0)
                {
                    
                    foreach(var item in rtnList)
                    {
                        chatsetTreeNodeItem obj = new chatsetTreeNodeItem();
                        obj.id = item.chatset_id;
                        obj.name = item.chatset_title;
                        list.Add(obj);
                    }
                }

            }

                return list;

        }

        //统计上传信息
        public async Task countChatset()
        {
             // Counts the user's non-custom entries per type in the database and sends the totals
             // through ChatSetApi.countChatSet. Any failure, including one from the API call, is
             // logged and swallowed, so the returned task completes normally.
             try
             {
                var cntObj = new CountChatsetRequest();
                 string userId = getCurrUser().getActiveCurrUser().curruser_uid;
                 cntObj.userid = userId;
                 var list = new List<CountChatsetItem>();

                 using (ChatsetContext dbContext = new ChatsetContext())
                 {
                     // Custom web entries are left out; addChatWebInfo does not set their type.
                     // Grouping runs in SQL, so three rows of type "a" and one of type "b" give
                     // two items, (a, 3) and (b, 1), and types with no rows do not appear.
                     var result = await dbContext.tbl_chatset
                         .AsNoTracking()
                         .Where(
                             t => t.chatset_uid == userId && t.chatset_iscustom == false
                         )
                         .GroupBy(t => t.chatset_type)
                         .Select(g => new {ChatType=g.Key, Count=g.Count()})
                         .ToListAsync();

                     foreach (var item in result)
                     {
                     CountChatsetItem subObj = new CountChatsetItem();
                     subObj.chattype=item.ChatType;
                     subObj.num=item.Count;
                     list.Add(subObj);
                     }
                 }

                 cntObj.list = list;

                 // The request is sent only after the context is disposed, so no database
                 // connection stays open during the network call.
                 ChatSetApi chatSetApi = new ChatSetApi();
                 await chatSetApi.countChatSet(cntObj);

            }
             catch (Exception ex)
             {
                 QiLog.error(ex, "countChatset error!");
                
             }
            
         }
    }

}
