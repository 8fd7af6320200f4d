/*
 * Reads line settings once from line.json in the app root folder and caches them for the object's
 * lifetime. getLine and getWebApiUrl read that cached object. When the file is absent, unreadable
 * or has empty fields, getLine returns "1" and getWebApiUrl returns ApiUrl.API_WEB_URL.
 */
using Newtonsoft.Json;

namespace RalmeRo.Models
{
    /// <summary>
    /// 当前线路：从数据目录的 line.json 读取线路与接口地址，缺省为 ApiUrl.API_WEB_URL
    /// </summary>
    internal class CurrLine
    {
        public const string LINEJSON = "line.json";

        private LineInfo? _lineInfo;

        private LineInfo getLineInfo()
        {
            // The file is read only on the first call. Later calls reuse the cached object, so
            // edits to line.json are not seen until a new CurrLine is created.
            if (_lineInfo == null)
            {
                try
                {
                    string path = System.IO.Path.Combine(QiUtil.getAppRootPath(), LINEJSON);
                    if (System.IO.File.Exists(path))
                    {
                        _lineInfo = JsonConvert.DeserializeObject<LineInfo>(System.IO.File.ReadAllText(path));
                    }
                }
                catch (Exception ex)
                {
                    QiLog.error(ex, "CurrLine read " + LINEJSON + " error!");
                }
                // A missing or failed file still leaves an empty LineInfo cached, so the read is
                // not retried and both fields fall back to their defaults.
                _lineInfo ??= new LineInfo();
            }
            return _lineInfo;
        }

        public string getLine() => string.IsNullOrEmpty(getLineInfo().line) ? "1" : getLineInfo().line!;

        public string getWebApiUrl()
        {
            string url = getLineInfo().webApiUrl ?? "";
            if (string.IsNullOrEmpty(url)) return RalmeRo.Models.Api.ApiUrl.API_WEB_URL;
            // A slash is added to the end when missing, so relative paths can always be appended
            // directly to the returned URL.
            return url.EndsWith("/") ? url : url + "/";
        }

        private class LineInfo
        {
            public string? line { get; set; }
            public string? webApiUrl { get; set; }
        }
    }
}
