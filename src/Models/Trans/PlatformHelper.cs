/*
 * Keeps the member's platform list and each account's language list in local JSON files, each
 * wrapped with the time it was fetched. Readers reuse a file younger than its limit: 60 seconds
 * for the platform list and 2 hours for a language list. Otherwise they call PlatformApi, rewrite
 * the file and read it back from disk. The service client, active user and platform file path are
 * created or built on first use and then kept in fields. The platform refresh is async and
 * getPlatformList waits on it synchronously, while the language path is synchronous throughout.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using RalmeRo.Models.Api.Platform;
using RalmeRo.Models.Data;

namespace RalmeRo.Models.Trans
{
    internal class PlatformHelper
    {
        /// <summary>
        /// Created on first call to getPlatformApi, so code should go through that getter instead
        /// of reading the field.
        /// </summary>
        private PlatformApi _platformApi;
        private Curruser _currUser = new Curruser();
        /// <summary>
        /// Empty until getPlatformListPath first builds it; after that the same path is reused for
        /// the helper's lifetime, so the user JSON directory is only asked for once.
        /// </summary>
        private string _platformFilePath = string.Empty;

        public PlatformHelper() { }

        private Curruser getCurrUser()
        {
            if (_currUser == null) { _currUser = new Curruser(); }
            return _currUser;
        }

        private PlatformApi getPlatformApi()
        {
            if ( _platformApi == null) { _platformApi = new PlatformApi(); }
            return _platformApi;
        }

        /// <summary>
        /// Requests the list for the active user's uid. A thrown exception is logged and the
        /// request is sent once more; if the retry also throws, the exception leaves this method.
        /// </summary>
        private async Task<GetMemberPlatformListResponse> getRemotePlatformList()
        {
            GetMemberPlatformListResponse response = new GetMemberPlatformListResponse();

            GetMemberPlatformRequest req = new GetMemberPlatformRequest();
            req.userid = getCurrUser().getActiveCurrUser().curruser_uid;

            try
            {
                response = await getPlatformApi().getMemberPlatformList(req).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                QiLog.warn(ex, "getRemotePlatformList() error,request again.");
                response = await getPlatformApi().getMemberPlatformList(req).ConfigureAwait(false);
            }

            return response;
        }

        private string getPlatformListPath()
        {
            if (string.IsNullOrEmpty(_platformFilePath))
            {
                _platformFilePath = QiUtil.getUserJsonDir() + "/" + QiGlobal.PLATFORMJSON;
            }

            return _platformFilePath;
        }

        /// <summary>
        /// Builds the per-account cache name. Accountid "a1" with sourceLang "en" gives
        /// lang_a1_en.json under the user language directory, and an empty sourceLang gives
        /// lang_a1.json, so each account and source language pair has its own file.
        /// </summary>
        private string getPlatformLangPath(GetMemberPlatformLangRequest request)
        {
            string accountId = request.accountid;
            string sourceLang = request.sourceLang;
            string filePath = QiUtil.getUserLangDir() + "/lang_" + accountId;

            if (!string.IsNullOrEmpty(sourceLang))
            {
                filePath += "_" + sourceLang;
            }

            filePath += ".json";

            return filePath;
        }

        /// <summary>
        /// Fetches the list and overwrites the file with it and the current time. A null response
        /// returns false and leaves any existing file as it was.
        /// </summary>
        public async Task<bool> resetPlatformList()
        {
            bool result = true;
            GetMemberPlatformListResponse response = await getRemotePlatformList().ConfigureAwait(false);

            if(response != null)
            {
                TransPlatformListObj obj = new TransPlatformListObj();
                obj.GetTime = DateTime.Now;
                obj.items = response.items;

                string content = JsonConvert.SerializeObject(obj);
                File.WriteAllText(getPlatformListPath(), content);

            }
            else
            {
                result = false;
            }

            return result;
        }

        public List<MemberPlatformInfo> getPlatformList()
        {
            List<MemberPlatformInfo> result = new List<MemberPlatformInfo>();
            string filePath = getPlatformListPath();
            
            string content = string.Empty;

            // Every branch except a fresh, parseable file refetches and leaves content empty, so
            // the file is read again below.
            if (File.Exists(filePath))
            {
                string fileContent = File.ReadAllText(filePath);
                if (string.IsNullOrEmpty(fileContent))
                {
                    resetPlatformList().GetAwaiter().GetResult();
                }
                else
                {
                    TransPlatformListObj? obj = JsonConvert.DeserializeObject<TransPlatformListObj>(fileContent);
                    if (obj != null)
                    {
                        DateTime getTime = obj.GetTime;
                        DateTime now = DateTime.Now;

                        // A list written at 10:00:00 is still used at 10:00:59 and is refetched
                        // from 10:01:01 on.
                        if (getTime.AddSeconds(60) < now)
                        {
                            resetPlatformList().GetAwaiter().GetResult();
                        }
                        else
                        {
                            content = fileContent;
                        }
                    }
                    else
                    {
                        resetPlatformList().GetAwaiter().GetResult();
                    }
                }
            }
            else
            {
                resetPlatformList().GetAwaiter().GetResult();
            }
            

            // After a refetch, the file just written is read back. If the refetch returned null,
            // whatever the file held before is returned; if no file existed, ReadAllText throws
            // FileNotFoundException.
            if (string.IsNullOrEmpty(content))
            {
                content = File.ReadAllText(filePath);
            }

            // An empty file, or one that parses to null, leaves result as the empty list.
            if (!string.IsNullOrEmpty(content))
            {
                TransPlatformListObj? obj = JsonConvert.DeserializeObject<TransPlatformListObj>(content);
                if (obj != null)
                {
                    result = obj.items;

                }
            }

            return result;
        }

        /// <summary>
        /// Synchronous counterpart of resetPlatformList for one account's language list, written to
        /// the path derived from the same request.
        /// </summary>
        private bool resetMemberPlatformLang(GetMemberPlatformLangRequest request)
        {
            bool result = true;
            GetMemberPlatformLangResponse response = getPlatformApi().getMemberPlatformLangList(request);

            if (response != null)
            {
                TransMemberPlatformLangObj obj = new TransMemberPlatformLangObj();
                obj.GetTime = DateTime.Now;
                obj.result = response;

                string content = JsonConvert.SerializeObject(obj);
                File.WriteAllText(getPlatformLangPath(request), content);

            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Follows the same read, refresh and read-back sequence as getPlatformList, keyed by
        /// request.accountid and request.sourceLang.
        /// </summary>
        public GetMemberPlatformLangResponse getMemberPlatformLangList(GetMemberPlatformLangRequest request)
        {
            GetMemberPlatformLangResponse result = new GetMemberPlatformLangResponse();
            string filePath = getPlatformLangPath(request);
            string jsonContent = string.Empty;


            if (File.Exists(filePath))
            {
                string fileContent = File.ReadAllText(filePath);
                if (string.IsNullOrEmpty(fileContent))
                {
                    resetMemberPlatformLang(request);
                }
                else
                {
                    TransMemberPlatformLangObj? obj = JsonConvert.DeserializeObject<TransMemberPlatformLangObj>(fileContent);

                    DateTime getTime = obj.GetTime;
                    DateTime now = DateTime.Now;
                        
                    // A file fetched at 09:00 is reused until 11:00 and refetched after that.
                    if(getTime.AddHours(2) < now)
                    {
                        resetMemberPlatformLang(request);
                    }
                    else
                    {
                        jsonContent = fileContent;
                    }
                }
            }
            else
            {
                resetMemberPlatformLang(request);
            }


            // As in getPlatformList, a refetch is followed by reading the rewritten file; a
            // missing file after a null response makes ReadAllText throw.
            if (string.IsNullOrEmpty(jsonContent))
            {
                jsonContent = File.ReadAllText(filePath);
            }

            if(!string.IsNullOrEmpty(jsonContent))
            {
                TransMemberPlatformLangObj? obj = JsonConvert.DeserializeObject<TransMemberPlatformLangObj>(jsonContent);
                result = obj.result;
            }

            return result;
        }
    }

}
