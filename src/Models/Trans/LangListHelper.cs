/*
 * Turns a language code into display text. It first scans the cached lang_*.json lists in the
 * user's language folder, then fetches one list through PlatformHelper with a default request.
 * When neither has the code, it returns the code itself. Errors are logged as warnings and also
 * fall back to the code.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using RalmeRo.Models.Api.Platform;

namespace RalmeRo.Models.Trans
{
    /// <summary>
    /// 语言代码的显示文字：取自会员的语言列表（PlatformHelper 缓存的文件）
    /// </summary>
    internal class LangListHelper
    {
        private PlatformHelper? _platformHelper;

        /// <summary>
        /// One PlatformHelper is created lazily and reused for this instance.
        /// </summary>
        private PlatformHelper getPlatformHelper()
        {
            return _platformHelper ?? (_platformHelper = new PlatformHelper());
        }

        /// <summary>
        /// Codes must match exactly. The first match wins, and a null list gives an empty string.
        /// </summary>
        private string findText(GetMemberPlatformLangResponse? response, string code)
        {
            if (response == null) return string.Empty;
            foreach (var item in response.items)
            {
                if (item.code == code) return item.text;
            }
            return string.Empty;
        }

        /// <summary>
        /// PlatformHelper 已缓存的语言列表（Langs 目录的 lang_*.json）
        /// </summary>
        public static IEnumerable<GetMemberPlatformLangResponse?> getCachedLists()
        {
            // Files are read lazily as the caller enumerates, so a search stops reading files once
            // it finds the code. A file holding JSON null yields null.
            foreach (string file in Directory.GetFiles(QiUtil.getUserLangDir(), "lang_*.json"))
            {
                yield return JsonConvert.DeserializeObject<TransMemberPlatformLangObj>(File.ReadAllText(file))?.result;
            }
        }

        /// <summary>
        /// 先查已缓存的语言列表，没有则取一次缺省列表；都没有时返回代码本身
        /// </summary>
        public string getLangTxt(string code)
        {
            // An empty or null code returns an empty string without reading any file.
            if (string.IsNullOrEmpty(code)) return string.Empty;
            try
            {
                foreach (var list in getCachedLists())
                {
                    string text = findText(list, code);
                    if (!string.IsNullOrEmpty(text)) return text;
                }

                // This fetch runs only when no cached list contains the code.
                string txt = findText(getPlatformHelper().getMemberPlatformLangList(new GetMemberPlatformLangRequest()), code);
                if (!string.IsNullOrEmpty(txt)) return txt;
            }
            catch (Exception ex)
            {
                QiLog.warn(ex, "getLangTxt(" + code + ") error!");
            }
            // For example, a code found in no list is returned unchanged as its own display text.
            return code;
        }
    }
}
