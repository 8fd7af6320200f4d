/*
 * Builds chat-set and chat-set-group request objects, stamps each one with the active user's uid,
 * and forwards it to a single ChatSetApi instance, returning that call's response. Both
 * collaborators are created when their fields are initialised, and the private getters recreate
 * them if a field is ever null. The uid is read through Curruser.getActiveCurrUser on every call
 * rather than cached, so a change of active user applies to the next request. The default-title
 * call and most group calls catch exceptions and return a failure value instead. The remaining API
 * calls let exceptions reach the caller, and getChatTypeOptions is built locally with no API call.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RalmeRo.Models.Api;
using RalmeRo.Models.Api.ChatSet;

using RalmeRo.Models.Data;


namespace RalmeRo.Models.ChatSet
{
    /// <summary>
    /// 聊天集Api接口请求辅助类
    /// </summary>
    internal class ChatSetApiHelper
    {
        /// <summary>
        /// Shared source of the current user; every request method reads curruser_uid through
        /// getCurrUser at call time.
        /// </summary>
        private Curruser _currUser = new Curruser();
        private Api.ChatSet.ChatSetApi _api = new Api.ChatSet.ChatSetApi();

        public ChatSetApiHelper()
        {
        }

        /// <summary>
        /// Returns the shared Curruser, creating one first if the field is null, so callers can
        /// chain getActiveCurrUser without a null check on the helper itself.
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
        /// Same lazy-recreate pattern as getCurrUser, applied to the single ChatSetApi instance
        /// that every request method goes through.
        /// </summary>
        private Api.ChatSet.ChatSetApi getChatSetApi()
        {
            if(_api == null)
            {
                _api = new Api.ChatSet.ChatSetApi();
            }

            return _api;
        }

        /// <summary>
        /// Save CharSet information
        /// </summary>
        /// <param name="saveInfo"></param>
        public async Task<ChatSetSaveResponse> saveChatSetInfo(ChatSetObj saveInfo)
        {
            ChatSetSaveRequest requestInfo = new Api.ChatSet.ChatSetSaveRequest();

            // The uid is read once and used twice: as the requesting user and as the fallback
            // owner of the chat set.
            string currUId = getCurrUser().getActiveCurrUser().curruser_uid;
            requestInfo.userid = currUId;

            // A null or empty chatset_uid is filled with the current uid, and this writes into the
            // caller's own saveInfo object. Example: chatset_uid "" with active uid "u1" sends
            // userid "u1" and chatset_uid "u1". A non-empty uid is kept even if it differs from
            // the requester.
            if(string.IsNullOrEmpty(saveInfo.chatset_uid))
            {
                saveInfo.chatset_uid = currUId;
            }
            requestInfo.saveinfo = saveInfo;

            // No try/catch here, so a failing API call surfaces as an exception from the awaited
            // task rather than as a failure response.
            return await getChatSetApi().saveChatSetInfo(requestInfo);
        }

        /// <summary>
        /// Get chatset list
        /// </summary>
        /// <returns></returns>
        public async Task<ChatSetListResponse> getChatsetList()
        {
            ChatSetListRequest requestInfo = new ChatSetListRequest();
            requestInfo.userid = getCurrUser().getActiveCurrUser().curruser_uid;

            return await getChatSetApi().getChatsetList(requestInfo);
        }

        /// <summary>
        /// 获取聊天工具列表
        /// </summary>
        /// <returns></returns>
        public async Task<ChatSetNavListResponse> getChatsetNavList()
        {
            // Uses the same ChatSetListRequest as getChatsetList; only the ChatSetApi method
            // called differs.
            ChatSetListRequest requestInfo = new ChatSetListRequest();
            requestInfo.userid = getCurrUser().getActiveCurrUser().curruser_uid;

            return await getChatSetApi().getChatsetNavList(requestInfo);
        }

        /// <summary>
        /// 获取聊天集详情
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public async Task<ChatSetInfoResponse> getChatSetInfo(string chatsetId)
        {
            ChatSetInfoRequest requestInfo = new ChatSetInfoRequest();
            requestInfo.userid = getCurrUser().getActiveCurrUser().curruser_uid;
            // The chat set id is passed through unchecked; an empty or null id goes to the API as
            // is.
            requestInfo.chatsetid = chatsetId;

            return await getChatSetApi().getChatsetInfo(requestInfo);
        }

        /// <summary>
        /// Delete Chatset information
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public async Task<BoolResponse> delChatSetInfo(string chatsetId)
        {
            // Like the other delete and change-group calls, errors are not caught here, so the
            // caller sees an exception instead of a BoolResponse.
            var delInfo = new ChatSetDelRequest();
            delInfo.userid = getCurrUser().getActiveCurrUser().curruser_uid;
            delInfo.chatsetid = chatsetId;

            return await getChatSetApi().delChatsetInfo(delInfo);
        }

        /// <summary>
        /// Get chat tool options
        /// </summary>
        /// <returns></returns>
        public List<ComboOption> getChatTypeOptions()
        {
            // A fresh list is built on each call, so callers may modify it. The first entry is a
            // prompt with an empty Value, so selecting it maps to no chat tool; list order is
            // display order.
            List<ComboOption> options = new List<ComboOption>();

            options.Add(new ComboOption { Value = string.Empty, Text = "选择聊天工具" });
            options.Add(new ComboOption { Value = "telegram_k", Text = "Telegram(WebK)" });
            options.Add(new ComboOption { Value = "whatsapp", Text = "WhatsApp" });
            options.Add(new ComboOption { Value = "line", Text = "LINE" });
            options.Add(new ComboOption { Value = "facebook", Text = "Facebook" });
            options.Add(new ComboOption { Value = "messenger", Text = "Messenger" });
            options.Add(new ComboOption { Value = "twitter", Text = "Twitter/X" });
            options.Add(new ComboOption { Value = "instagram", Text = "Instagram" });

            return options;
        }

        /// <summary>
        /// Get chatset default title
        /// </summary>
        /// <param name="chatsetType"></param>
        /// <returns></returns>
        public async Task<string> getDefaultTitle(string chatsetType)
        {
            // An exception and an unsuccessful response both give string.Empty, so callers cannot
            // tell a failure from an empty title.
            try
            {
                ChatSetNewTitleRequest request = new ChatSetNewTitleRequest();
                request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
                request.chatset_type = chatsetType;

                ChatSetNewTitleResponse response = await getChatSetApi().getChatSetNewTitle(request);
                // On success=false the response title is ignored entirely.
                if (response.success)
                {
                    return response.title;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get title error!");
                return string.Empty;
            }
        }

        /// <summary>
        /// Get chatset group information
        /// </summary>
        /// <returns></returns>
        public async Task<ChatSetGroupNewInfoResponse> getGroupDefaultInfo()
        {
            // Exceptions are turned into a locally built response with success=false and a fixed
            // message, so callers check success instead of catching.
            try
            {
                ChatSetGroupNewInfoRequest request = new ChatSetGroupNewInfoRequest();
                request.userid = getCurrUser().getActiveCurrUser().curruser_uid;

                return await getChatSetApi().getChatSetGroupNewInfo(request);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get title error!");
                ChatSetGroupNewInfoResponse response = new ChatSetGroupNewInfoResponse();
                response.success = false;
                response.message = "Request default information error!";

                return response;
            }
        }

        /// <summary>
        /// Save Chatset group information
        /// </summary>
        /// <param name="groupTitle"></param>
        /// <param name="groupInx"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<ChatSetGroupSaveResponse> saveChatsetGroupInfo(string groupTitle,int groupInx,string groupId = "")
        {
            try
            {
                ChatSetGroupInfoRequest request = new ChatSetGroupInfoRequest();

                // One uid serves as both the requester and the group's owner (chatsetgroup_uid).
                string currUserId = getCurrUser().getActiveCurrUser().curruser_uid;
                request.userid = currUserId;
                // groupId defaults to an empty string and is copied unchanged into
                // chatsetgroup_id. Any exception while filling saveinfo or calling the API is
                // converted into a failure response below.
                request.saveinfo.chatsetgroup_id = groupId;
                request.saveinfo.chatsetgroup_title = groupTitle;
                request.saveinfo.chatsetgroup_uid = currUserId;
                // groupInx is passed through with no range check.
                request.saveinfo.chatsetgroup_inx = groupInx;


                return await getChatSetApi().saveChatSetGroupInfo(request);

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get default group info error!");
                ChatSetGroupSaveResponse response = new ChatSetGroupSaveResponse();
                response.success = false;
                response.message = "Request default information error!";

                return response;
            }
        }

        /// <summary>
        /// Get group information
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<ChatSetGroupInfoResponse> getGroupInfo(string groupId)
        {
            try
            {
                // getGroupAllInfo builds the same GetChatSetGroupInfoRequest; only the API method
                // called differs.
                GetChatSetGroupInfoRequest request = new GetChatSetGroupInfoRequest();
                request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
                request.groupid = groupId;

                return await getChatSetApi().getChatSetGroupInfo(request);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group info error!");
                ChatSetGroupInfoResponse response = new ChatSetGroupInfoResponse();
                response.success = false;
                response.message = "Request information error!";

                return response;
            }
        }
        /// <summary>
        /// Get group all information
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<ChatSetGroupAllInfoResponse> getGroupAllInfo(string groupId)
        {
            try
            {
                GetChatSetGroupInfoRequest request = new GetChatSetGroupInfoRequest();
                request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
                request.groupid = groupId;

                return await getChatSetApi().getChatSetGroupAllInfo(request);

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group info error!");
                ChatSetGroupAllInfoResponse response = new ChatSetGroupAllInfoResponse();
                response.success = false;
                response.message = "Request information error!";

                return response;
            }
        }

        /// <summary>
        /// Get chatset group list
        /// </summary>
        /// <returns></returns>
        public async Task<ChatSetGroupListResponse> getChatsetGroupList()
        {
            try
            {
                ChatSetGroupListRequest request = new ChatSetGroupListRequest();
                // Like the other group reads, this returns a success=false response rather than
                // throwing when the request fails.
                string currUserId = getCurrUser().getActiveCurrUser().curruser_uid;
                request.userid = currUserId;

                return await getChatSetApi().getChatSetGroupList(request);
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "Get group list error!");
                ChatSetGroupListResponse response = new ChatSetGroupListResponse();
                response.success = false;
                response.message = "Get group list error!";

                return response;
            }
        }

        /// <summary>
        /// del chatset group information
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<BoolResponse> delChatSetGroupInfo(string groupId)
        {
            DelChatSetGroupInfoRequest request = new DelChatSetGroupInfoRequest();
            request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
            request.groupid = groupId;

            // Unlike the other group calls, this one has no try/catch, so errors propagate to the
            // caller.
            return await getChatSetApi().delChatsetGroupInfo(request);
        }

        /// <summary>
        /// Get all chatset groups
        /// </summary>
        /// <param name="chatsetId"></param>
        /// <returns></returns>
        public async Task<ChatSetGroupComboStoreResponse> getChatSetChgGroupStore(string chatsetId)
        {
            GetChatsetChgGroupComboxStoreRequest request = new GetChatsetChgGroupComboxStoreRequest();
            request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
            // The request carries the chat set id alongside the user id, so the returned group
            // choices are tied to that chat set.
            request.chatsetid = chatsetId;

            return await getChatSetApi().getChatsetGroupChgStore(request);
        }

        /// <summary>
        /// Save chatset change group information
        /// </summary>
        /// <param name="chatsetId">聊天集Id</param>
        /// <param name="groupId">新的聊天集组Id</param>
        /// <returns></returns>
        public async Task<BoolResponse> saveChatSetChgGroupInfo(string chatsetId, string groupId)
        {
            SaveChatsetChgGroupRequest request = new SaveChatsetChgGroupRequest();
            request.userid = getCurrUser().getActiveCurrUser().curruser_uid;
            request.chatsetid = chatsetId;
            // groupId is sent as newgroupid; the chat set's current group is not part of the
            // request.
            request.newgroupid = groupId;

            return await getChatSetApi().saveChatSetChgGroupInfo(request);
        }
    }
}
