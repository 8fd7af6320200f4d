/*
 * Calls the member endpoints for login, password change and account lookup. Each method builds a
 * request object, posts it as JSON through one RestApi, and maps the reply or any exception to a
 * response object instead of throwing. The three URLs are fixed at construction, using the
 * CurrLine address when it differs from the built-in one.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RalmeRo.Models.Api.Member
{
    class MemberApi
    {
        private static string _apiWebUrl = ApiUrl.API_WEB_URL;

        private RestApi? _api;

        /// <summary>
        /// Built from the built-in address; the constructor may overwrite all three, and readonly
        /// fields allow that only there.
        /// </summary>
        private readonly string _memberLoginUrl = _apiWebUrl + "member/login";
        private readonly string _changePasswordUrl = _apiWebUrl + "member/changepassword";
        private readonly string _getAccountInfoUrl = _apiWebUrl + "member/getaccountinfo";

        public MemberApi()
        {
            // The RestApi is created here, so getRestApi normally just returns it.
            _api = new RestApi();
            CurrLine currLine = new CurrLine();
            var localUrl = currLine.getWebApiUrl();
            if (localUrl != _apiWebUrl)
            {
                _memberLoginUrl = localUrl + "member/login";
                _changePasswordUrl = localUrl + "member/changepassword";
                _getAccountInfoUrl = localUrl + "member/getaccountinfo";
            }
        }

        private RestApi getRestApi()
        {
            if (_api == null)
            {
                _api = new RestApi();
            }
            return _api;
        }

        /// <summary>
        /// 会员登录
        /// </summary>
        public async Task<MemberLoginResponse> memberLogin(string username, string password)
        {
            try
            {
                MemberLoginRequest req = new MemberLoginRequest { username = username, password = password };
                string post_json = JsonConvert.SerializeObject(req);
                // Login and password change pass false as the third argument, while the account
                // lookup passes true.
                string result = await getRestApi().getWebApiResponse(this._memberLoginUrl, post_json, false).ConfigureAwait(false);
                // An empty reply is reported as a connection failure, which is distinct from the
                // unexpected-error message used for a null parse or an exception.
                if (string.IsNullOrEmpty(result))
                {
                    return new MemberLoginResponse { success = false, message = "无法连接服务器!" };
                }
                // A JSON null reply falls back to a failed response rather than returning null.
                return JsonConvert.DeserializeObject<MemberLoginResponse>(result) ?? new MemberLoginResponse { success = false, message = "意外错误!" };
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "memberLogin(" + username + ") Error!");
                return new MemberLoginResponse { success = false, message = "意外错误!" };
            }
        }

        /// <summary>
        /// 修改密码
        /// </summary>
        public async Task<ApiResponse> changePassword(string uid, string token, string oldpassword, string newpassword)
        {
            try
            {
                MemberChangePasswordRequest req = new MemberChangePasswordRequest { uid = uid, token = token, oldpassword = oldpassword, newpassword = newpassword };
                string post_json = JsonConvert.SerializeObject(req);
                string result = await getRestApi().getWebApiResponse(this._changePasswordUrl, post_json, false).ConfigureAwait(false);
                if (string.IsNullOrEmpty(result))
                {
                    return new ApiResponse { success = false, message = "无法连接服务器!" };
                }
                // Same fallback as login: null deserialization becomes a failed ApiResponse.
                return JsonConvert.DeserializeObject<ApiResponse>(result) ?? new ApiResponse { success = false, message = "意外错误!" };
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "changePassword(" + uid + ") Error!");
                return new ApiResponse { success = false, message = "意外错误!" };
            }
        }

        /// <summary>
        /// 获取翻译账号信息
        /// </summary>
        public async Task<GetMemberAccountInfoResponse> getMemberAccountInfo(string uid, string accountId)
        {
            try
            {
                GetMemberAccountInfoRequest req = new GetMemberAccountInfoRequest { userid = uid, accountid = accountId };
                string post_json = JsonConvert.SerializeObject(req);
                string result = await getRestApi().getWebApiResponse(this._getAccountInfoUrl, post_json, true).ConfigureAwait(false);
                // Unlike login, an empty reply here returns a default response with success false
                // and an empty message, not a connection error.
                GetMemberAccountInfoResponse response = new GetMemberAccountInfoResponse();
                if (!string.IsNullOrEmpty(result))
                {
                    // A null parse result keeps the default response created above.
                    response = JsonConvert.DeserializeObject<GetMemberAccountInfoResponse>(result) ?? response;
                }
                return response;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getMemberAccountInfo(" + accountId + ") Error!");
                // Exceptions, including ones from the awaited request, are logged and returned as
                // a failed response.
                return new GetMemberAccountInfoResponse { success = false, message = "意外错误!" };
            }
        }
    }
}
