/*
 * Fetches a script by its code from the local server with a GET request carrying the bearer token,
 * and returns an empty string if anything throws.
 */
using System;
using System.Threading.Tasks;

namespace RalmeRo.Models.Api
{
    class ApiUtil
    {
        public static async Task<string> getScript(string code)
        {
            try
            {
                RestApi restApi = new RestApi();
                // 本地服务器地址
                CurrLine currLine = new CurrLine();
                // The code is appended as is, without encoding. For example, code "a1" gives the
                // local base followed by "script/a1".
                string local_api_url = currLine.getWebApiUrl() + "script/" + code;
                // The empty body is ignored because the GET branch of getWebApiResponse sends no
                // content, and a non-success status also comes back as an empty string.
                return await restApi.getWebApiResponse(local_api_url, "", true, "GET");
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "getScript(" + code + ") Error!");
                return string.Empty;
            }
        }
    }
}
