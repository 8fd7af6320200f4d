/*
 * Client for the chat-set server endpoints. Each public method names an action and a failure
 * builder, and postApi serializes the request to JSON, posts it to the base address plus
 * "chatset/" plus the action, and deserializes the reply into the typed response. The base address
 * is fixed at construction from CurrLine. Failures never throw to the caller; they come back as
 * response objects.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RalmeRo.Models.Api.ChatSet
{
    /// <summary>
    /// 聊天集 REST 接口
    /// </summary>
    class ChatSetApi
    {
        private static string _apiWebUrl = ApiUrl.API_WEB_URL;

        private RestApi? _api;

        /// <summary>
        /// Starts as the built-in address and is replaced in the constructor when CurrLine reports
        /// a different one, so a per-line server address wins.
        /// </summary>
        private readonly string _apiUrl = _apiWebUrl;

        public ChatSetApi()
        {
            CurrLine currLine = new CurrLine();
            var localUrl = currLine.getWebApiUrl();
            if (localUrl != _apiWebUrl)
            {
                _apiUrl = localUrl;
            }
        }

        /// <summary>
        /// Creates the RestApi on first use and reuses it for every later call on this instance.
        /// </summary>
        private RestApi getRestApi()
        {
            if (_api == null)
            {
                _api = new RestApi();
            }
            return _api;
        }

        /// <summary>
        /// POST 请求并转换结果；失败时返回 fail(消息)
        /// </summary>
        private async Task<T> postApi<T>(string action, object req, Func<string, T> fail) where T : new()
        {
            try
            {
                string post_json = JsonConvert.SerializeObject(req);
                // For action "getchatsetlist" the URL is _apiUrl + "chatset/getchatsetlist".
                // ConfigureAwait(false) lets the rest of this method run off the caller's
                // synchronization context, so callers on the UI thread must marshal back before
                // touching controls.
                string result = await getRestApi().getWebApiResponse(_apiUrl + "chatset/" + action, post_json, true).ConfigureAwait(false);
                // An empty reply yields a default-constructed T with no message; for the response
                // classes in this document that means success is false.
                T response = new T();
                if (!string.IsNullOrEmpty(result))
                {
                    // A JSON literal null deserializes to null, which is replaced with a fresh T
                    // so callers never get null.
                    response = JsonConvert.DeserializeObject<T>(result) ?? new T();
                }
                return response;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "ChatSetApi " + action + " error!");
                // Network and JSON errors are logged and turned into the caller's failure object,
                // which carries the fixed error message.
                return fail("意外错误!");
            }
        }

        public Task<ChatSetSaveResponse> saveChatSetInfo(ChatSetSaveRequest req) =>
            postApi("savechatsetinfo", req, m => new ChatSetSaveResponse { success = false, message = m });

        public Task<ChatSetListResponse> getChatsetList(ChatSetListRequest req) =>
            postApi("getchatsetlist", req, m => new ChatSetListResponse { success = false, message = m });

        public Task<ChatSetNavListResponse> getChatsetNavList(ChatSetListRequest req) =>
            postApi("getchatsetnavlist", req, m => new ChatSetNavListResponse { success = false, message = m });

        public Task<ChatSetInfoResponse> getChatsetInfo(ChatSetInfoRequest req) =>
            postApi("getchatsetinfo", req, m => new ChatSetInfoResponse { success = false, message = m });

        /// <summary>
        /// Delete replies use BoolResponse, so the failure object sets result rather than success.
        /// </summary>
        public Task<BoolResponse> delChatsetInfo(ChatSetDelRequest req) =>
            postApi("delchatsetinfo", req, m => new BoolResponse { result = false, message = m });

        public Task<ChatSetNewTitleResponse> getChatSetNewTitle(ChatSetNewTitleRequest req) =>
            postApi("getchatsetnewtitle", req, m => new ChatSetNewTitleResponse { success = false, message = m });

        public Task<ChatSetGroupNewInfoResponse> getChatSetGroupNewInfo(ChatSetGroupNewInfoRequest req) =>
            postApi("getchatsetgroupnewinfo", req, m => new ChatSetGroupNewInfoResponse { success = false, message = m });

        public Task<ChatSetGroupSaveResponse> saveChatSetGroupInfo(ChatSetGroupInfoRequest req) =>
            postApi("savechatsetgroupinfo", req, m => new ChatSetGroupSaveResponse { success = false, message = m });

        public Task<ChatSetGroupInfoResponse> getChatSetGroupInfo(GetChatSetGroupInfoRequest req) =>
            postApi("getchatsetgroupinfo", req, m => new ChatSetGroupInfoResponse { success = false, message = m });

        public Task<ChatSetGroupAllInfoResponse> getChatSetGroupAllInfo(GetChatSetGroupInfoRequest req) =>
            postApi("getchatsetgroupallinfo", req, m => new ChatSetGroupAllInfoResponse { success = false, message = m });

        public Task<ChatSetGroupListResponse> getChatSetGroupList(ChatSetGroupListRequest req) =>
            postApi("getchatsetgrouplist", req, m => new ChatSetGroupListResponse { success = false, message = m });

        public Task<BoolResponse> delChatsetGroupInfo(DelChatSetGroupInfoRequest req) =>
            postApi("delchatsetgroupinfo", req, m => new BoolResponse { result = false, message = m });

        public Task<ChatSetGroupComboStoreResponse> getChatsetGroupChgStore(GetChatsetChgGroupComboxStoreRequest req) =>
            postApi("getchatsetgroupchgstore", req, m => new ChatSetGroupComboStoreResponse { success = false, message = m });

        /// <summary>
        /// 变更聊天所在分组
        /// </summary>
        public Task<BoolResponse> saveChatSetChgGroupInfo(SaveChatsetChgGroupRequest req) =>
            postApi("savechatsetchggroup", req, m => new BoolResponse { result = false, message = m });

        /// <summary>
        /// 上传各聊天类型的数量统计
        /// </summary>
        public Task<ApiResponse> countChatSet(CountChatsetRequest req) =>
            postApi("countchatset", req, m => new ApiResponse { success = false, message = m });
    }
}
