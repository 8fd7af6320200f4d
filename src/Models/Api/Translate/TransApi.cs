/*
 * Sends single and batch translation requests to the server as JSON POSTs with the bearer token,
 * and maps the replies to response objects. Endpoint paths start on the fixed base and move to the
 * local server base in the constructor when the two differ. An empty reply or any exception
 * becomes a failure response with message ERR100, so callers check success rather than catching.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalmeRo.Models.Api;
using RalmeRo.Models.Trans;

namespace RalmeRo.Models.Api.Translate
{
    class TransApi
    {
        /// <summary>
        /// This field is static so that the instance initializers of the two URLs can read it.
        /// </summary>
        private static string _apiWebUrl = ApiUrl.API_WEB_URL;

        /// <summary>
        /// Created on first use and then shared by both endpoints, so calls on one TransApi reuse
        /// the token that RestApi cached.
        /// </summary>
        private RestApi _api;

        private string _transActionUrl = _apiWebUrl + "trans/action";
        private string _transBatchActionUrl = _apiWebUrl + "trans/batchaction";
        public TransApi()
        {
            CurrLine currLine = new CurrLine();
            var localUrl = currLine.getWebApiUrl();
            if (localUrl != _apiWebUrl)
            {
                _transActionUrl = localUrl + "trans/action";
                _transBatchActionUrl = localUrl + "trans/batchaction";
            }
        }

        private RestApi getRestApi ()
        {
            // The ?? operator assigns a new RestApi only when _api is null, then returns the
            // field.
            return _api ?? (_api = new RestApi());
        }

        /// <summary>
        /// 单条消息翻译API
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<TransClientResponse> getTransAction (TransClientRequest request)
        {
            try
            {
                var post_json = JsonConvert.SerializeObject(request);
                // Passing true attaches the Authorization header.
                var result = await getRestApi().getWebApiResponse(_transActionUrl, post_json,true).ConfigureAwait(false);
                TransClientResponse transClientResponse = new TransClientResponse();
                // An empty string means RestApi saw a non-success status, so the response is
                // marked as failed with the same code the catch uses.
                if (!string.IsNullOrEmpty(result))
                {
                    // The deserialized object replaces the default, so success and message come
                    // from the server's JSON.
                    transClientResponse = JsonConvert.DeserializeObject<TransClientResponse> (result);
                }
                else
                {
                    transClientResponse.success = false;
                    transClientResponse.message = "ERR100";
                }
                return transClientResponse;

            }
            catch 
            {
                // Covers JSON parse errors as well as a second failed attempt inside RestApi.
                return new TransClientResponse { success = false, message = "ERR100" };
            }

        }

        /// <summary>
        /// 批量翻译消息客户端接口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<TransClientBatchResponse> getBatchTransAction(TransClientBatchRequest request)
        {
            try
            {
                var post_json = JsonConvert.SerializeObject(request);
                // Same flow as the single call, sent to the batch endpoint with the token.
                var result = await getRestApi().getWebApiResponse(_transBatchActionUrl, post_json, true).ConfigureAwait(false);
                TransClientBatchResponse transClientBatchResponse = new TransClientBatchResponse();
                if (!string.IsNullOrEmpty(result))
                {
                    // The server's targetTextList replaces the empty default list.
                    transClientBatchResponse = JsonConvert.DeserializeObject<TransClientBatchResponse>(result);
                }
                else
                {
                    transClientBatchResponse.success = false;
                    transClientBatchResponse.message = "ERR100";
                }
                return transClientBatchResponse;

            }
            catch
            {
                // Failure shape matching the empty-reply branch, with an empty item list.
                return new TransClientBatchResponse { success = false, message = "ERR100" };
            }

        }

    }

}
