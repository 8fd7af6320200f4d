/*
 * Asks the server for a user's platforms and for an account's platform languages. It posts the
 * serialized request with the bearer token and deserializes the reply. The list call is
 * asynchronous, while the language call blocks on the synchronous RestApi path. Endpoint paths
 * start on the fixed base and are moved to the local server base in the constructor when the two
 * differ. In both methods an empty reply becomes a blank response object, and any exception
 * becomes a failure response with a fixed message.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RalmeRo.Models.Api.Platform
{
    class PlatformApi
    {
        /// <summary>
        /// This field is static so that the instance field initializers below may read it, because
        /// C# forbids instance initializers from reading other instance fields.
        /// </summary>
        private static string _apiWebUrl = ApiUrl.API_WEB_URL;

        private RestApi? _api;

        /// <summary>
        /// These readonly fields can still be reassigned in the constructor, which is where the
        /// local base replaces them.
        /// </summary>
        private readonly string _getMemberPlatformListUrl = _apiWebUrl + "platform/getmemberplatformlist";
        private readonly string _getMemberPlatformLangListUrl = _apiWebUrl + "platform/getmemberplatformlanglist";

        public PlatformApi()
        {
            _api = new RestApi();
            CurrLine currLine = new CurrLine();
            var localUrl = currLine.getWebApiUrl();
            if (localUrl != _apiWebUrl)
            {
                _getMemberPlatformListUrl = localUrl + "platform/getmemberplatformlist";
                _getMemberPlatformLangListUrl = localUrl + "platform/getmemberplatformlanglist";
            }
        }

        /// <summary>
        /// Guards against a null client by creating one on demand, although the constructor already
        /// sets _api.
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
        /// 获取平台列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<GetMemberPlatformListResponse> getMemberPlatformList(GetMemberPlatformRequest req)
        {
            try
            {
                string post_json = JsonConvert.SerializeObject(req);

                // RestApi returns an empty string on a non-success status, which leaves the
                // default response below with success false and an empty list.
                string result = await getRestApi().getWebApiResponse(this._getMemberPlatformListUrl, post_json, true).ConfigureAwait(false);
                GetMemberPlatformListResponse getMemberPlatformListResponse = new GetMemberPlatformListResponse();
                if (!string.IsNullOrEmpty(result))
                {
                    // The deserialized object replaces the default entirely, so success, message
                    // and items all come from the server's JSON.
                    getMemberPlatformListResponse = JsonConvert.DeserializeObject<GetMemberPlatformListResponse>(result);

                }
                return getMemberPlatformListResponse;
            }
            catch 
            {
                // Any exception lands here instead of reaching the caller. This includes a JSON
                // parse error or a second failed attempt inside RestApi.
                return new GetMemberPlatformListResponse { success = false, message = "意外错误!" };
            }

        }

        /// <summary>
        /// 获取平台语言列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public GetMemberPlatformLangResponse getMemberPlatformLangList(GetMemberPlatformLangRequest req)
        {
            try
            {
                string post_json = JsonConvert.SerializeObject(req);

                // This call blocks the calling thread until the POST finishes, including its one
                // repeat attempt if the first one throws.
                string result = getRestApi().getWebApiResponseNotAsync(this._getMemberPlatformLangListUrl, post_json, true);
                GetMemberPlatformLangResponse getMemberPlatformLangResponse = new GetMemberPlatformLangResponse();
                if (!string.IsNullOrEmpty(result))
                {
                    getMemberPlatformLangResponse = JsonConvert.DeserializeObject<GetMemberPlatformLangResponse>(result);

                }
                return getMemberPlatformLangResponse;
            }
            catch
            {
                // Same failure shape as the list call, so callers check success rather than
                // catching.
                return new GetMemberPlatformLangResponse { success = false, message = "意外错误!" };
            }

        }

    }
}
