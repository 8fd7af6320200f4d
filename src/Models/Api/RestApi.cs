/*
 * Sends JSON POST or plain GET requests and returns the response body as a string, with async and
 * blocking variants chosen by a request type string. Each request builds a new HttpClient,
 * optionally adds an Authorization header from the current user's token, and adds a fixed
 * User-Agent header. A non-success status yields an empty string. When the first attempt throws,
 * the same request is sent once more inside the catch, so an exception from that second attempt
 * reaches the caller. The token is read once and then cached for the life of the instance.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RalmeRo.Models.Data;

namespace RalmeRo.Models.Api
{
    class RestApi
    {
        /// <summary>
        /// Created on first use by getCurrUser and kept for this instance.
        /// </summary>
        private Curruser _user;

        private string _token;

        public RestApi()
        { 

        }

        /// <summary>
        /// Creates the Curruser on first use and reuses it on later calls.
        /// </summary>
        private Curruser getCurrUser ()
        {
            if (_user == null)
                _user = new Curruser();
            return _user;
        }

        /// <summary>
        /// Builds the Authorization value by prefixing the active user's token with "Bearer " (a
        /// token abc becomes "Bearer abc"). Once set, the value is kept, so a later change of the
        /// active user's token is not seen by an existing RestApi.
        /// </summary>
        private string getToken()
        {
            try
            {
                // With no active user, _token stays null and null is returned, so the next call
                // looks the user up again.
                if (_token == null && getCurrUser().getActiveCurrUser() != null)
                {
                    _token = "Bearer " + getCurrUser().getActiveCurrUser().curruser_token;
                }
                return _token;
            }
            catch (Exception ex)
            {
                // On failure an empty string is returned while _token stays null, so the next call
                // retries the lookup.
                QiLog.error(ex, "getToken() is error!");
                return "";
            }
        }

        /// <summary>
        /// POST方式获取API数据
        /// </summary>
        /// <param name="url">API地址</param>
        /// <param name="postJsonData">post 数据</param>
        /// <param name="isToken">是否需要tokenToken是否使用?</param>
        /// <returns></returns>
        private async Task<string> postRequest(string url, string postJsonData, bool isToken)
        {
            // The result stays empty unless a 2xx response arrives, and callers treat an empty
            // string as failure.
            string result = string.Empty;
            try
            {
                // Each request gets its own client, which is disposed afterwards, so no headers
                // carry over between calls.
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        // The header is added only when isToken is true, and its value is the
                        // cached token from getToken.
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    // The body is sent as UTF-8 with an application/json content type.
                    HttpContent httpContent = new StringContent(postJsonData, Encoding.UTF8, "application/json");
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // ConfigureAwait(false) resumes without the caller's synchronization context.
                    HttpResponseMessage response = await client.PostAsync(url, httpContent).ConfigureAwait(false);
                    // Only 2xx bodies are returned to the caller.
                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        // The error body is read and discarded, so callers never see the server's
                        // error text.
                        _ = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the URL and the JSON body, then repeats the request once from scratch. If
                // this attempt also throws, the exception leaves the method.
                QiLog.error(ex, "postRequest:" + url + "," + "json:"  +postJsonData + " is error!request again!");
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    HttpContent httpContent = new StringContent(postJsonData, Encoding.UTF8, "application/json");
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    HttpResponseMessage response = await client.PostAsync(url, httpContent).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        _ = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }

                }

            }
            // Empty unless one of the two attempts got a 2xx response.
            return result;
        }

        /// <summary>
        /// GET方式获取API数据
        /// </summary>
        /// <param name="url">API地址</param>
        /// <param name="isToken">是否使用Token?</param>
        /// <returns></returns>
        private async Task<string> getRequest(string url, bool isToken)
        {
            // Same shape as postRequest but without a body. These awaits lack
            // ConfigureAwait(false), so they resume on the caller's context.
            string result = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // Preparing the response to receive.
                    HttpResponseMessage response = await client.GetAsync(url);
                    
                    // Sending the request.
                    if (response.IsSuccessStatusCode)
                    {
                        // Non-success statuses leave result empty, and here the error body is not
                        // read at all.
                        result = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs, then sends one more GET. An exception from this attempt propagates to the
                // caller.
                QiLog.error(ex, "postRequest:" + url + " is error!request again!");
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // Preparing the response to receive.
                    HttpResponseMessage response = await client.GetAsync(url);

                    // Sending the request.
                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsStringAsync();
                    }

                }

            }
            // Empty unless one of the two attempts returned a 2xx response.
            return result;
        }

        /// <summary>
        /// 获取API返回值
        /// </summary>
        /// <param name="url">api地址</param>
        /// <param name="isToken">Token授权?</param>
        /// <param name="requestType">POST/GET</param>
        /// <returns></returns>
        public async Task<string> getWebApiResponse (string url, string postJson,bool isToken = false,string requestType = "POST")
        {
            // postJson is used only by the POST branch.
            string result = string.Empty;
            // Only the exact string "GET" selects GET; any other value, including "get" in
            // lowercase, falls through to POST.
            switch (requestType)
            {
                case "GET":
                    {
                        // Unlike the POST branch, this await keeps the caller's synchronization
                        // context.
                        result = await getRequest(url,isToken);
                        break;
                    }
                default:
                    {
                        result = await postRequest(url,postJson, isToken).ConfigureAwait(false);
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Blocking GET that waits on each async call with GetAwaiter().GetResult(), which rethrows
        /// the original exception rather than an AggregateException. Like the async version, it
        /// repeats once inside the catch.
        /// </summary>
        private string getRequestNotAsync(string url, bool isToken)
        {
            string result = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // Preparing the response to receive.
                    var response = client.GetAsync(url).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        // Reads the body only on a 2xx status, and otherwise leaves result empty.
                        result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the failure, then repeats the GET once, and an exception from that attempt
                // reaches the caller.
                QiLog.error(ex, "postRequest:" + url + " is error!request again!");
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // Preparing the response to receive.
                    var response = client.GetAsync(url).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }

                }

            }
            return result;
        }

        /// <summary>
        /// Blocking POST. The first attempt waits with .Result, which wraps failures in
        /// AggregateException, while the repeat attempt uses GetAwaiter().GetResult(). The catch
        /// below handles either exception type.
        /// </summary>
        private string postRequestNotAsync(string url, string postJsonData, bool isToken)
        {
            string result = string.Empty;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    HttpContent httpContent = new StringContent(postJsonData, Encoding.UTF8, "application/json");
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    // Blocks the current thread until the response headers arrive.
                    HttpResponseMessage response = client.PostAsync(url, httpContent).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        // The error body is read and dropped, as in the async POST.
                        _ = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }

                }
            }
            catch (Exception )
            {
                // Unlike the other three request methods, the first failure here is not logged
                // before the request is repeated.
                using (HttpClient client = new HttpClient())
                {
                    if (isToken)
                    {
                        string _jwt = getToken();
                        client.DefaultRequestHeaders.Add("Authorization", _jwt);
                    }
                    HttpContent httpContent = new StringContent(postJsonData, Encoding.UTF8, "application/json");
                    client.DefaultRequestHeaders.Add("User-Agent", "Quaretia/2.0 (Avalonia; .NET Core 8.0; Windows 11)");
                    HttpResponseMessage response = client.PostAsync(url, httpContent).GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                    {
                        result = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }
                    else
                    {
                        _ = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }

                }

            }
            // Empty unless one of the two attempts returned a 2xx response.
            return result;

        }
        /// <summary>
        /// Blocking counterpart of getWebApiResponse with the same dispatch: only an exact "GET"
        /// selects the GET path, and everything else posts postJson.
        /// </summary>
        public string getWebApiResponseNotAsync(string url, string postJson, bool isToken = false, string requestType = "POST")
        {
            string result = string.Empty;
            switch (requestType)
            {
                case "GET":
                    {
                        result = getRequestNotAsync(url, isToken);
                        break;
                    }
                default:
                    {
                        result = postRequestNotAsync(url, postJson, isToken);
                        break;
                    }
            }
            return result;
        }
    }
}
