using System;
using System.Collections;
using Lingua;

namespace RalmeRo.Models.Trans
{
    /// <summary>
    /// 语言识别（Lingua，低精度模式：载入快、内存小）：判断文本是否为给定语言
    /// </summary>
    internal class LangIdHelper
    {
        private static readonly Lazy<LanguageDetector> _detector =
            new Lazy<LanguageDetector>(() => LanguageDetectorBuilder.FromAllLanguages().WithLowAccuracyMode().Build());

        /// <summary>
        /// 识别文本的语言代码（ISO 639-1 小写），无法识别时为空
        /// </summary>
        public string getLangCode(string text)
        {
            Language lang = _detector.Value.DetectLanguageOf(text);
            if (lang == Language.Unknown) return string.Empty;
            return lang.IsoCode6391().ToString().ToLower();
        }

        /// <summary>
        /// "result"：文本属于 lang 时为 1，否则 0（"1000" 自动识别总为 0）；"langcode"：识别出的语言代码。
        /// lang 只比较 "-" / "_" 之前的部分，如 zh-CN 与 zh 相同。
        /// </summary>
        public Hashtable validLang(string lang, string text)
        {
            Hashtable result = new Hashtable();
            result["result"] = 0;
            result["langcode"] = string.Empty;
            try
            {
                string code = getLangCode(text);
                result["langcode"] = code;
                string baseLang = (lang ?? string.Empty).Split('-', '_')[0].Trim().ToLower();
                if (lang != "1000" && !string.IsNullOrEmpty(code) && baseLang == code)
                {
                    result["result"] = 1;
                }
            }
            catch (Exception ex)
            {
                QiLog.warn(ex, "validLang(" + lang + ") error!");
            }
            return result;
        }
    }
}
