/*
 * Detects the language of text with Lingua. When at least two of the cached member language codes
 * map to Lingua languages, a detector limited to them is built once and reused. Otherwise a
 * low-accuracy detector over all languages is used. validLang compares the detected ISO 639-1 code
 * with the base part of a requested language.
 */
using System;
using System.Collections;
using Lingua;

namespace RalmeRo.Models.Trans
{
    /// <summary>
    /// 语言识别（Lingua）：判断文本是否为给定语言。在会员可翻译的语言（已缓存的语言列表）中高精度识别；
    /// 还没有缓存的语言列表时，在全部语言中低精度识别（载入快、内存小）
    /// </summary>
    internal class LangIdHelper
    {
        /// <summary>
        /// The all-language detector is built lazily on first use and then shared.
        /// </summary>
        private static readonly Lazy<LanguageDetector> _detector =
            new Lazy<LanguageDetector>(() => LanguageDetectorBuilder.FromAllLanguages().WithLowAccuracyMode().Build());

        private static readonly object _lock = new object();
        /// <summary>
        /// Once built, this detector is kept for the process lifetime and is not rebuilt when the
        /// cached lists change.
        /// </summary>
        private static LanguageDetector? _memberDetector;

        private static LanguageDetector getDetector()
        {
            // The lock lets only one thread build the member detector.
            lock (_lock)
            {
                if (_memberDetector != null) return _memberDetector;
                // Only the part before "-" or "_" is kept, so "zh-CN" and "zh_TW" both become
                // "zh". The HashSet removes duplicates.
                var codes = LangListHelper.getCachedLists().SelectMany(list => list?.items ?? new())
                    .Select(item => item.code.Split('-', '_')[0].Trim().ToLower()).ToHashSet();
                // A language is kept only when its lowercase ISO 639-1 code is in the set.
                var langs = Enum.GetValues<Language>().Where(l => l != Language.Unknown && codes.Contains(l.IsoCode6391().ToString().ToLower())).ToArray();
                // FromLanguages 需要至少两种语言
                if (langs.Length < 2) return _detector.Value;
                return _memberDetector = LanguageDetectorBuilder.FromLanguages(langs).Build();
            }
        }

        /// <summary>
        /// 识别文本的语言代码（ISO 639-1 小写），无法识别时为空
        /// </summary>
        public string getLangCode(string text)
        {
            // Lingua returns Unknown when no candidate language fits.
            Language lang = getDetector().DetectLanguageOf(text);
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
            // These defaults are returned unchanged if detection throws.
            result["result"] = 0;
            result["langcode"] = string.Empty;
            try
            {
                string code = getLangCode(text);
                result["langcode"] = code;
                // For example, "pt_BR" becomes "pt", and a null lang becomes an empty string.
                string baseLang = (lang ?? string.Empty).Split('-', '_')[0].Trim().ToLower();
                // If "pt_BR" is requested and the text is detected as "pt", result is 1. An
                // undetected text or the auto value "1000" gives 0.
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
