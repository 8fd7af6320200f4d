/*
 * Fetches a script by its code. It posts a small JSON request tagged with a fixed version label,
 * then either decodes the reply with ScriptUtil.Decode or returns the encoded reply unchanged. The
 * endpoint starts on the fixed base and is moved to the local server base in the constructor when
 * the two differ. Any exception is logged and turned into an empty string.
 */
using System;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RalmeRo.Models.Api.Script
{
    class ScriptApi
    {
        /// <summary>
        /// This field is static so that the instance initializer of _getScriptUrl can read it.
        /// </summary>
        private static string _apiWebUrl = ApiUrl.API_WEB_URL;

        private RestApi? _api;

        private string _getScriptUrl = _apiWebUrl + "script/getscript";

        /// <summary>
        /// _api is left null here and is created on first use by getRestApi.
        /// </summary>
        public ScriptApi()
        {
            CurrLine currLine = new CurrLine();
            var localUrl = currLine.getWebApiUrl();
            if (localUrl != _apiWebUrl)
            {
                _getScriptUrl = localUrl + "script/getscript";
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
        /// 获取解码后的脚本内容
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<string> getScriptText(string code)
        {
            try
            {
                ScriptPostRequest postRequest = new ScriptPostRequest();
                postRequest.code = code;
                postRequest.ver = "V2.0";
                string post_json = JsonConvert.SerializeObject(postRequest);
                // No isToken argument is passed, so the default false sends this POST without an
                // Authorization header.
                string result = await getRestApi().getWebApiResponse(this._getScriptUrl, post_json).ConfigureAwait(false);
                // Decode catches its own errors and returns an empty string, so exceptions
                // reaching the catch below come from building or sending the request.
                return ScriptUtil.Decode(result);

            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getScriptText(" + code + ") error!");
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取加密的脚本内容
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public async Task<string> getScriptText2(string code)
        {
            try
            {
                ScriptPostRequest postRequest = new ScriptPostRequest();
                postRequest.code = code;
                postRequest.ver = "V2.0";
                string post_json = JsonConvert.SerializeObject(postRequest);
                // Same request as getScriptText, also sent without a token.
                string result = await getRestApi().getWebApiResponse(this._getScriptUrl, post_json).ConfigureAwait(false);
                // Returns the still-encoded reply, for callers that decode it themselves.
                return result;
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getScriptText2(" + code + ") error!");
                return string.Empty;
            }
        }
    }
}
