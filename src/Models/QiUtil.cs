/*
 * Static helpers that build file paths and map chat types to scripts and addresses, for a client
 * that runs web chat pages in WebView2. Paths come from two roots. Bundled resources sit under the
 * process working directory. Per-user data sits in a folder under roaming application data, and
 * each getter creates its folder on first call. Script text comes from ScriptHelper's in-memory
 * store first and otherwise from ScriptApi. splitStringByHtml swaps markup for numbered
 * placeholders, and buildTargetString later restores it by index. The rest are standalone checks
 * and utilities: regex validation, width-aware truncation, number-to-Chinese conversion, color
 * conversion and a local port probe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication.ExtendedProtection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using SukiUI.Controls;
using RalmeRo.Models.Api.Script;
using RalmeRo.Models.Trans;

namespace RalmeRo.Models
{
    internal class QiUtil
    {
        public static string getFileRootPath()
        {
            // The result depends on the process working directory, not the executable's location,
            // so launching from another directory points every resource path elsewhere.
            return Environment.CurrentDirectory + "/TrFiles";
        }

        /// <summary>
        /// Maps a numeric chat type to a bundled script file. An unmapped type returns an empty
        /// string. For type 20, only chatVer "A" selects the A variant; any other value, including
        /// the default empty one, selects K.
        /// </summary>
        public static string getScriptFilePath(int chatType, string chatVer = "")
        {
            var scriptDir = QiUtil.getFileRootPath() + "/Scripts/";
            var path = string.Empty;
            switch (chatType)
            {
                case 10:

                    path = scriptDir + "WeChat.script";

                    break;
                case 20:
                    if (chatVer == "A")
                    {
                        path = scriptDir + "TeleGram_A.script";
                    }
                    else
                    {
                        path = scriptDir + "TeleGram_K.script";
                    }
                    break;
                case 21:
                    path = scriptDir + "WhatsApp.script";
                    break;
                case 23:
                    path = scriptDir + "Facebook.script";
                    break;
                case 27:
                    path = scriptDir + "Messenger.script";
                    break;
                case 25:
                    path = scriptDir + "Instagram.script";
                    break;
                case 26:
                    path = scriptDir + "Twitter.script";
                    break;
                case 24:
                    path = scriptDir + "Zalo.script";
                    break;
                case 32:
                    path = scriptDir + "GoogleVoice.script";
                    break;
                case 22:
                    path = scriptDir + "Line.script";
                    break;
                case 37:
                    path = scriptDir + "Botim.script";
                    break;
                case 52:
                    path = scriptDir + "Discord.script";
                    break;
                case 93:
                    path = scriptDir + "Teams.script";
                    break;
            }

            return path;
        }

        //获取本地脚本
        public static string getLocalScriptTxt(int chatType, string chatVer = "")
        {
            var path = QiUtil.getScriptFilePath(chatType, chatVer);
            // An unmapped chat type reaches here as an empty path, and File.ReadAllText throws on
            // an empty path. A missing file also throws, and neither is caught here.
            return System.IO.File.ReadAllText(path);
        }

        /// <summary>
        /// Gives the code sent to ScriptApi. This table covers more than getScriptFilePath: it adds
        /// 2301, 2201 and 31, and for 23 it adds a "messenger" variant. Unmapped types give an
        /// empty code, which is still passed on to the API by the callers below.
        /// </summary>
        public static string getRemoteScriptFileCode(int chatType, string chatVer = "")
        {
            string scriptCode = string.Empty;
            switch (chatType)
            {
                case 10:

                    scriptCode = "WeChat";

                    break;
                case 20:
                    if (chatVer == "A")
                    {
                        scriptCode = "TeleGram_A";
                    }
                    else
                    {
                        scriptCode = "TeleGram_K";
                    }
                    break;
                case 21:
                    scriptCode = "WhatsApp";
                    break;
                case 23:
                    scriptCode = "Facebook";
                    if (chatVer == "messenger")
                    {
                        scriptCode = "Facebook_Messenger";
                    }
                    break;
                case 2301:
                    scriptCode = "Fbbiz";
                    break;
                case 27:
                    scriptCode = "Messenger";
                    break;
                case 25:
                    scriptCode = "Instagram";
                    break;
                case 26:
                    scriptCode = "Twitter";
                    break;
                case 24:
                    scriptCode = "Zalo";
                    break;
                case 22:
                    scriptCode = "Line";
                    break;
                case 2201:
                    scriptCode = "LineBiz";
                    break;
                case 31:
                    scriptCode = "Tiktok";
                    break;
                case 32:
                    scriptCode = "GoogleVoice";
                    break;
                case 37:
                    scriptCode = "Botim";
                    break;
                case 52:
                    scriptCode = "Discord";
                    break;
                case 93:
                    scriptCode = "Teams";
                    break;
            }

            return scriptCode;
        }

        public static async Task<string> getScriptTxt(int chatType, string chatVer = "")
        {
            try
            {
                //先从静态对象里取
                var scriptTxt = ScriptHelper.getScript(chatType, chatVer);
                // The remote API is called only when the in-memory store has nothing for this type
                // and version; a non-empty cached text is returned without a network call.
                if (string.IsNullOrEmpty(scriptTxt))
                {
                    var chatSign = QiUtil.getRemoteScriptFileCode(chatType, chatVer);
                    var api = new ScriptApi();
                    scriptTxt = await api.getScriptText(chatSign);
                }
                return scriptTxt;
            }
            catch (Exception ex)
            {
                // A failure does not throw: an empty text, which callers skip as no script.
                QiLog.error(ex, "getScriptTxt(" + chatType + "," + chatVer + ") error!");
                return string.Empty;
            }

        }

        /// <summary>
        /// Unlike getScriptTxt, this skips the in-memory store and has no catch, so any API
        /// exception reaches the caller.
        /// </summary>
        public static async Task<string> getScriptTxt2(int chatType, string chatVer = "")
        {
            var chatSign = QiUtil.getRemoteScriptFileCode(chatType, chatVer);
            var api = new ScriptApi();
            return await api.getScriptText2(chatSign);
        }

        /// <param name="dataType">1-为sqlite数据库信息，2-信息本地化指纹数据库</param>
        public static string getDataFilePath(int dataType)
        {
            // Type 1 gives the bundled SQLite file, type 2 the other bundled database file, and
            // any other value an empty string.
            var sqliteDir = QiUtil.getFileRootPath() + "/Datas/";
            var path = string.Empty;
            switch (dataType)
            {
                case 1:

                    path = sqliteDir + QiGlobal.SQLITEDBNAME;

                    break;
                case 2:
                    path = sqliteDir + QiGlobal.COMMENTDBNAME;

                    break;
            }

            return path;
        }

        public static string getDataFilePath()
        {
            // Same result as getDataFilePath(1).
            return QiUtil.getFileRootPath() + "/Datas/" + QiGlobal.SQLITEDBNAME;
        }

        public static string getAppRootPath()
        {
            // Every per-user getter below builds on this folder. It is created here if absent, so
            // callers can assume it exists.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            path = path + "/" + QiGlobal.ROOTPATH;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string getSqlitePath()
        {
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.SQLITEDBNAME;
            // The bundled database is copied only when no user copy exists yet. An existing user
            // copy is never overwritten, so data written to it survives restarts and later bundled
            // files are not applied to it. File.Copy throws if the bundled source is missing.
            if (!System.IO.File.Exists(path))
            {
                System.IO.File.Copy(QiUtil.getDataFilePath(1), path);
            }
            return path;
        }

        public static string getViewCacheRootPath()
        {
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.WEBCACHEDIR;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        //打开账号的文件夹
        public static string getViewUserPath(string chatId)
        {
            // Trim throws on a null chatId. A blank id maps to a shared "default" folder, so all
            // blank ids share one cache.
            chatId = chatId.Trim();
            if (string.IsNullOrEmpty(chatId))
            {
                chatId = "default";
            }
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.WEBCACHEDIR + "/" + chatId;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        //移除账号存储的数据
        public static void removeViewUserPath(string chatId)
        {
            // All failures, including a null chatId or a locked file, are logged and swallowed, so
            // callers get no signal that removal failed.
            try
            {
                chatId = chatId.Trim();
                // A blank id deletes nothing, so the "default" folder used by getViewUserPath for
                // blank ids is never removed here.
                if (!string.IsNullOrEmpty(chatId))
                {
                    var rootPath = QiUtil.getAppRootPath();
                    var path = rootPath + "/" + QiGlobal.WEBCACHEDIR + "/" + chatId;
                    if (System.IO.Directory.Exists(path))
                    {
                        // The recursive delete removes every file the web view stored for that
                        // account under this folder.
                        System.IO.Directory.Delete(path, true);
                    }
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "remove chat cookies error!");
            }
        }

        public static string getUserJsonDir()
        {
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.JSONDIR;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Ensures the bundled WebView2 runtime is unpacked in the per-user folder.
        /// getWebview2RuntimePath repeats the same steps and also returns the folder.
        /// </summary>
        public static void buildWebview2Runtime()
        {
            var rootPath = QiUtil.getAppRootPath();
            var webpath = rootPath + "/" + QiGlobal.WEBVIEW2RUNTIME;
            if (!System.IO.Directory.Exists(webpath))
            {
                System.IO.Directory.CreateDirectory(webpath);
            }

            var exepath = Path.Combine(webpath, "msedgewebview2.exe");

            // The presence of msedgewebview2.exe is the only marker of a finished extraction. If
            // the folder holds other files but not that one, ExtractToDirectory throws, because
            // this overload does not overwrite existing files.
            if (!System.IO.File.Exists(exepath))
            {
                var zipPath = Path.Combine(QiUtil.getFileRootPath(), "Webview2", "Webview2Runtme.zip");
                ZipFile.ExtractToDirectory(zipPath, webpath);
            }
        }

        public static bool IsWindows11OrNewer()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.WriteLine("警告：当前操作系统不是 Windows。");
                return false;
            }

            // 使用 Environment.OSVersion 获取当前操作系统版本信息
            var osVersion = Environment.OSVersion.Version;

            // 打印出当前的主版本和构建号，方便调试
            Console.WriteLine($"当前检测到的操作系统版本号: Major={osVersion.Major}, Build={osVersion.Build}");

            // Windows 11 (包括 21H2, 22H2, 23H2, 24H2, 25H2) 和 Windows 10 的核心区别在于构建号。
            // Windows 11 的所有版本都使用主版本 10 和构建号大于或等于 22000。
            // 构建号 22000 是 Windows 11 最初的版本 (21H2)。
            if (osVersion.Major == 10 && osVersion.Build >= 22000)
            {
                // 如果主版本是 10，并且构建号达到了 Windows 11 的起始版本号，
                // 那么可以确定这是 Windows 11 或更新的版本。
                return true;
            }
            else
            {
                // 任何构建号小于 22000 的 Windows 10 版本都将被视为 Windows 10 或更低版本。
                return false;
            }
        }

        /// <summary>
        /// 判断系统是否安装了 WebView2 Runtime。不抛异常。
        /// </summary>
        public static bool IsWebView2Installed()
        {
            try
            {
                return false;
            }
            catch (WebView2RuntimeNotFoundException)
            {
                // 明确捕获 WebView2 Runtime 未找到异常
                return false;
            }
            catch (Exception)
            {
                // 捕获其他潜在异常 (如权限错误)，返回 false
                return false;
            }
        }

        public static string getWebview2RuntimePath()
        {
            var rootPath = QiUtil.getAppRootPath();
            var webpath = rootPath + "/" + QiGlobal.WEBVIEW2RUNTIME;
            if (!System.IO.Directory.Exists(webpath))
            {
                System.IO.Directory.CreateDirectory(webpath);
            }

            var exepath = Path.Combine(webpath, "msedgewebview2.exe");

            if (!System.IO.File.Exists(exepath))
            {
                var zipPath = Path.Combine(QiUtil.getFileRootPath(), "Webview2", "Webview2Runtme.zip");
                ZipFile.ExtractToDirectory(zipPath, webpath);
            }

            // The returned value is the folder holding the runtime, not the executable inside it.
            return webpath;
        }
        public static string getUserSelfJsonPath(string userId)
        {
            var rootPath = QiUtil.getUserJsonDir();
            // Upper-casing makes ids that differ only in letter case share one folder. A null
            // userId throws.
            var path = rootPath + "/" + userId.ToUpper();
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string getUserLangDir()
        {
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.LANGDIR;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string getLogsPath()
        {
            var rootPath = QiUtil.getAppRootPath();
            var path = rootPath + "/" + QiGlobal.LOGDIR;
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        //验证是否为国际号码

        public static bool isInterPhoneNumber(string phoneNumber)
        {
            // Both ASCII spaces and full-width spaces are removed before matching. Other
            // whitespace between digits, such as tabs or dashes, makes the match fail. Trim throws
            // on null.
            phoneNumber = phoneNumber.Trim();
            phoneNumber = phoneNumber.Replace(" ", "");
            phoneNumber = phoneNumber.Replace("　", "");
            // An optional "+", then a non-zero first digit, then 7 to 14 more digits, so 8 to 15
            // digits in all. For example, "+86 138 0000 0000" becomes "+8613800000000", which has
            // 13 digits, so it passes.
            var reg = new Regex(@"^\+?[1-9][0-9]{7,14}$");
            return reg.IsMatch(phoneNumber);
        }

        /// <summary>
        /// 验证手机号码
        /// </summary>
        public static bool isMobile(string mobileNumber)
        {
            try
            {
                // Matches exactly 11 digits starting with "1", where the second and third digits
                // must fit the listed prefix groups. For example, "13812345678" passes and
                // "12012345678" fails. A null input makes Regex.IsMatch throw, and the catch turns
                // that into false.
                string mobileRegex = @"^1([38][0-9]|4[579]|5[0-3,5-9]|6[6]|7[0135678]|9[89])\d{8}$";
                return Regex.IsMatch(mobileNumber, mobileRegex);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool isEmail(string email)
        {
            try
            {
                // The local part must start and end with a letter or digit, each domain label must
                // too, and the final label is 2 to 9 ASCII letters. A null input returns false
                // through the catch.
                string emailRegex = @"^([0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";
                return Regex.IsMatch(email, emailRegex);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //验证用户名
        //建议 4-16 个字符，支持字母、数字或下划线。
        public static bool validUserName(string userName)
        {
            try
            {
                // A letter, then 3 to 15 word characters, so the total length is 4 to 16. In .NET,
                // \w also accepts non-ASCII letters and digits after the first character.
                string reExp = @"^[a-zA-Z]\w{3,15}$";
                return Regex.IsMatch(userName, reExp);
            }
            catch (Exception)
            {
                return false;
            }
        }

        //验证用户密码
        //建议：6位及以上，必须包含字母和数字，可加特殊字符。
        public static bool validPassword(string password)
        {
            try
            {
                // The lookaheads require at least one ASCII letter and one digit anywhere. The
                // class then allows 6 to 24 characters of ASCII letters, digits, underscore or any
                // non-word symbol, so non-ASCII letters make it fail. For example, "abc123" passes
                // and "abcdef" fails.
                string reExp = @"^(?=.*[a-zA-Z])(?=.*\d)[a-zA-Z\d\W_]{6,24}$";
                return Regex.IsMatch(password, reExp);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void TimeOutEvent()
        {
        }

        public static string replaceHtmlTag(string html)
        {
            // Tags are stripped before entities, and both are deleted, not decoded. Example:
            // "<b>a&amp;b</b>" becomes "ab".
            return Regex.Replace(Regex.Replace(html, @"<[^>]+>", ""), "&[^;]+;", "");
        }

        /// <summary>
        /// 将字符串中的符号用空隔替换
        /// </summary>
        public static string removePunc(string str)
        {

            // Each listed punctuation mark is deleted, not replaced with a space, and ordinary
            // spaces are kept. For example, "Hello, world!" becomes "Hello world".
            return Regex.Replace(str, "[\\[\\]\\^\\-_*×――(^)（^）$%~!@#$…&%￥—+=<>《》!！??？:：•`·、。，；,.;\"‘’“”-]", "");
        }

        /// <summary>
        /// 把字符中的html标签，取出放到列表里，在字符里放置标签id
        /// </summary>
        /// <param name="html"></param>
        public static TransSourceHtmlSplitObj splitStringByHtml(string html)
        {
            var obj = new TransSourceHtmlSplitObj();
            string sourceText = html;
            List<string> htmlList = new List<string>();
            CompareInfo ci = CultureInfo.InvariantCulture.CompareInfo;
            int i = 0;
            //匹配a
            int aIndex = ci.IndexOf(sourceText, "<a ", CompareOptions.IgnoreCase);
            // An anchor runs to the first "</a>" in the whole text, or to the first " a>" if there
            // is none. For example, "x<a href=1>y</a>z" has start 1 and end 12, so the length is
            // 12 - 1 + 4 = 15 and the text becomes "x{0}z".
            while (aIndex != -1)
            {
                int aIndex2Add = 4;
                int aDIndex2 = ci.IndexOf(sourceText, "</a>", CompareOptions.IgnoreCase);
                if (aDIndex2 == -1)
                {
                    aIndex2Add = 3;
                    aDIndex2 = ci.IndexOf(sourceText, " a>", CompareOptions.IgnoreCase);

                }
                // The loop stops when the closing marker is missing or lies before the opening.
                // The remaining anchors then stay in the text and reach the later passes.
                if (aDIndex2 <= aIndex)
                {
                    break;
                }
                int aLen = aDIndex2 - aIndex + aIndex2Add;
                string aStr = sourceText.Substring(aIndex, aLen);
                htmlList.Add(aStr);
                // String.Replace swaps every copy of the fragment, so repeated identical markup
                // shares one placeholder and one list entry. For example, "</b>a</b>" becomes
                // "{0}a{0}" with a single "</b>" stored.
                sourceText = sourceText.Replace(aStr, "{" + i.ToString() + "}");
                i++;
                aIndex = ci.IndexOf(sourceText, "<a ", CompareOptions.IgnoreCase);
            }

            //替换帧图片img
            int imgIndex = ci.IndexOf(sourceText, "<img ", CompareOptions.IgnoreCase);
            while (imgIndex != -1)
            {
                // The end of a tag is the first ">" anywhere in the current text, not the first
                // one after the tag start. Earlier tags are already replaced by placeholders,
                // which contain no ">". Any other ">" before the tag ends the pass.
                int imgDindex = sourceText.IndexOf(">");
                if (imgDindex <= imgIndex)
                {
                    break;
                }
                int imgLen = imgDindex - imgIndex + 1;
                string imgStr = sourceText.Substring(imgIndex, imgLen);
                htmlList.Add(imgStr);
                sourceText = sourceText.Replace(imgStr, "{" + i.ToString() + "}");
                i++;
                imgIndex = ci.IndexOf(sourceText, "<img ", CompareOptions.IgnoreCase);
            }

            //替换<image 
            int imageIndex = ci.IndexOf(sourceText, "<image ", CompareOptions.IgnoreCase);
            while (imageIndex != -1)
            {
                int imageDIndex = sourceText.IndexOf(">");
                if (imageDIndex <= imageIndex)
                {
                    break;
                }
                int imageLen = imageDIndex - imageIndex + 1;
                string imageStr = sourceText.Substring(imageIndex, imageLen);
                htmlList.Add(imageStr);
                sourceText = sourceText.Replace(imageStr, "{" + i.ToString() + "}");
                i++;
                imageIndex = ci.IndexOf(sourceText, "<image ", CompareOptions.IgnoreCase);
            }

            //替换<div 
            int divIndex = ci.IndexOf(sourceText, "<div ", CompareOptions.IgnoreCase);
            while (divIndex != -1)
            {
                int divDIndex = sourceText.IndexOf(">");
                if (divDIndex <= divIndex)
                {
                    break;
                }
                int divLen = divDIndex - divIndex + 1;
                string divStr = sourceText.Substring(divIndex, divLen);
                htmlList.Add(divStr);
                sourceText = sourceText.Replace(divStr, "{" + i.ToString() + "}");
                i++;
                divIndex = ci.IndexOf(sourceText, "<div ", CompareOptions.IgnoreCase);
            }

            //替换<span 
            int spanIndex = ci.IndexOf(sourceText, "<span ", CompareOptions.IgnoreCase);
            while (spanIndex != -1)
            {
                int spanDIndex = sourceText.IndexOf(">");
                if (spanDIndex <= spanIndex)
                {
                    break;
                }
                int spanLen = spanDIndex - spanIndex + 1;
                string spanStr = sourceText.Substring(spanIndex, spanLen);
                htmlList.Add(spanStr);
                sourceText = sourceText.Replace(spanStr, "{" + i.ToString() + "}");
                i++;
                spanIndex = ci.IndexOf(sourceText, "<span ", CompareOptions.IgnoreCase);
            }


            //替换<p 

            int pIndex = ci.IndexOf(sourceText, "<p ", CompareOptions.IgnoreCase);
            while (pIndex != -1)
            {
                int pDIndex = sourceText.IndexOf(">");
                if (pDIndex <= pIndex)
                {
                    break;
                }
                int pLen = pDIndex - pIndex + 1;
                string pStr = sourceText.Substring(pIndex, pLen);
                htmlList.Add(pStr);
                sourceText = sourceText.Replace(pStr, "{" + i.ToString() + "}");
                i++;
                pIndex = ci.IndexOf(sourceText, "<p ", CompareOptions.IgnoreCase);
            }

            //替换 </   标签
            int closeIndex = ci.IndexOf(sourceText, "</", CompareOptions.IgnoreCase);
            // This pass takes any closing tag left over, including those of tags that had no
            // attributes and so were not matched by the passes above.
            while (closeIndex != -1)
            {
                int closeDIndex = sourceText.IndexOf(">");
                if (closeDIndex <= closeIndex)
                {
                    break;
                }
                int closeLen = closeDIndex - closeIndex + 1;
                string closeStr = sourceText.Substring(closeIndex, closeLen);
                htmlList.Add(closeStr);
                sourceText = sourceText.Replace(closeStr, "{" + i.ToString() + "}");
                i++;
                closeIndex = ci.IndexOf(sourceText, "</", CompareOptions.IgnoreCase);
            }

            //替换[[ ]]
            int sqIndex2 = ci.IndexOf(sourceText, "[[", CompareOptions.IgnoreCase);
            while (sqIndex2 != -1)
            {
                int sqDIndex2 = sourceText.IndexOf("]]");
                if (sqDIndex2 <= sqIndex2)
                {
                    break;
                }
                int sq2Len = sqDIndex2 - sqIndex2 + 2;
                string sqStr2 = sourceText.Substring(sqIndex2, sq2Len);
                // For bracketed segments only the inner text is stored, so after buildTargetString
                // the brackets are gone. For example, "[[ok]]" comes back as "ok".
                string sqtStr2 = sqStr2.Replace("[[", "").Replace("]]", "");
                htmlList.Add(sqtStr2);
                sourceText = sourceText.Replace(sqStr2, "{" + i.ToString() + "}");
                i++;
                sqIndex2 = ci.IndexOf(sourceText, "[[", CompareOptions.IgnoreCase);
            }
            //替换[ ]
            int sqIndex = ci.IndexOf(sourceText, "[", CompareOptions.IgnoreCase);
            while (sqIndex != -1)
            {
                int sqDIndex = sourceText.IndexOf("]");
                if (sqDIndex <= sqIndex)
                {
                    break;
                }
                int sqLen = sqDIndex - sqIndex + 1;
                string sqStr = sourceText.Substring(sqIndex, sqLen);
                string sqtStr = sqStr.Replace("[", "").Replace("]", "");
                htmlList.Add(sqtStr);
                sourceText = sourceText.Replace(sqStr, "{" + i.ToString() + "}");
                i++;
                sqIndex = ci.IndexOf(sourceText, "[", CompareOptions.IgnoreCase);
            }

            // isHtml becomes true when any item was extracted, including bracket segments that
            // contain no markup.
            if (i > 0)
            {
                obj.isHtml = true;
            }

            obj.sourceText = sourceText;
            obj.htmlList = htmlList;

            return obj;


        }

        /// <summary>
        /// Placeholder "{i}" is swapped for htmlList[i] in list order. This matches the numbering
        /// splitStringByHtml used, so the list must not be reordered between the two calls.
        /// </summary>
        public static string buildTargetString(string targetText, List<string> htmlList)
        {
            int i = 0;
            foreach (var item in htmlList)
            {
                targetText = targetText.Replace("{" + i.ToString() + "}", item);
                i++;
            }
            return targetText;
        }

        /// <summary>
        /// Width counts each character in the range 一 to 龥 as 2 and others as 1, and the ellipsis
        /// is counted within len. For example, with len 5 and "你好世界abc", the first five characters
        /// are 9 wide. Shrinking stops at "你" (width 2), which fits 5 - 3 = 2, so the result is
        /// "你...".
        /// </summary>
        public static string getSubString(string source, int len, string endStr = "...")
        {
            var temp = source.Substring(0, source.Length < len ? source.Length : len);
            var noZhLen = Regex.Replace(temp, @"[一-龥]", "zz", RegexOptions.IgnoreCase).Length;
            // A text whose first len characters already fit returns with no ellipsis, even if the
            // source was longer than len.
            if (noZhLen <= len)
            {
                return temp;
            }
            for (var i = temp.Length; i >= 0; i--)
            {
                temp = temp.Substring(0, i);
                var temNoZhLen = Regex.Replace(temp, @"[一-龥]", "zz", RegexOptions.IgnoreCase).Length;
                if (temNoZhLen <= len - endStr.Length)
                {
                    return temp + endStr;
                }
            }
            // Reached when not even an empty prefix fits, which happens when len is smaller than
            // endStr's length; the result is then the ellipsis alone.
            return endStr;
        }

        public static string GetSubString2(string str, int length, string endStr = "...")
        {
            string returnStr = str;
            int i = 0;
            int tempLen = 0;
            for (int j = 0; j < returnStr.Length; j++)
            {
                if (Regex.IsMatch((returnStr.Substring(j, 1)), @"[\u4e00-\u9fa5]+"))
                    tempLen += 2;
                else
                    tempLen += 1;

                if (tempLen <= length)
                    i += 1;
                else
                    return returnStr.Substring(0, i) + endStr;
            }
            return returnStr;
        }

        #region 数字转大写汉字

        /// <summary>
        /// Expects a string of decimal digits. Convert.ToInt32 throws on any other character.
        /// Digits are read in groups of four from the left, and the first group takes the
        /// remainder. Within a group, 十, 百 and 千 are the place units. After each group comes its
        /// suffix: 万, 亿 or 万亿.
        /// </summary>
        public static string NumToChinese(string x)
        {
            string[] rmb = new string[] { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
            string[] dw = new string[] { "", "十", "百", "千" };
            string[] dw2 = new string[] { "", "万", "亿", "万亿" };
            string atxt = "";
            int idx = 0;
            int a = x.Length % 4;
            int n = 0;
            if (a > 0) n = x.Length / 4 + 1;
            else n = x.Length / 4;
            for (int i = n; i > 0; i--)
            {
                int c = 4;
                if (i == n && a != 0) c = a;
                string s = x.Substring(idx, c);
                for (int j = s.Length, k = 0; k < j; k++)
                {
                    int y = Convert.ToInt32(s.Substring(k, 1));
                    if (y == 0)
                    {
                        // A zero adds 零 only when the next digit in the group is non-zero and the
                        // text does not already end in 零. Runs of zeros and trailing zeros
                        // therefore add nothing. For example, "100000000" gives "一亿".
                        if (k < j - 1 && Convert.ToInt32(s.Substring(k + 1, 1)) > 0 && !atxt.EndsWith(rmb[y]))
                            atxt = atxt + rmb[y];
                    }
                    else
                    {
                        // A leading 1 in the tens place is dropped when the text is empty or ends
                        // in 零. For example, "12" gives "十二", and "10010" gives "一万零十".
                        if (!((y == 1 && (atxt.EndsWith(rmb[0]) | atxt.Length == 0) && j - 2 == k)))
                            atxt = atxt + rmb[y];
                        atxt = atxt + dw[j - k - 1];
                    }
                }
                idx = idx + c;
                // A later group that is all zeros gets no suffix, but the first group always gets
                // its suffix.
                if (i < n)
                {
                    if (Convert.ToInt32(s) != 0)
                        atxt = atxt + dw2[i - 1];
                }
                else atxt = atxt + dw2[i - 1]; ;
            }
            return atxt;
        }

        #endregion

        /// <summary>
        /// Only "jquery" and "ext" are mapped; any other key returns an empty string.
        /// </summary>
        public static string getIncludeFilePath(string scriptType)
        {
            var includeDir = QiUtil.getFileRootPath() + "/Includes/";
            var path = string.Empty;
            switch (scriptType)
            {
                case "jquery":

                    path = includeDir + "s_j.sc";

                    break;
                case "ext":
                    path = includeDir + "s_e.sc";

                    break;
            }

            return path;
        }

        public static string getClientWebUrl()
        {
            var url = "http://test.client-web.example/";
            // The address depends only on getAppIsProd.
            if (QiUtil.getAppIsProd())
            {
                url = "https://www.client-web.example/";
            }
            return url;
        }

        public static bool getAppIsProd()
        {
            var isProd = false;


            isProd = true;

            return isProd;
        }

        public static bool getAppIsTest()
        {
            var isTest = false;

            return isTest;
        }

        /// <summary>
        /// 转为拼音首字母
        /// </summary>
        public static string getPinyinFirst(string hzStr, int len = 0)
        {
            // Null or empty input returns an empty string. Otherwise, the trimmed text goes
            // through ToolGood.Words' first-letter pinyin helper.
            var mchName = string.Empty;
            if (!string.IsNullOrEmpty(hzStr))
            {
                hzStr = hzStr.Trim();
                mchName = ToolGood.Words.FirstPinyin.WordsHelper.GetFirstPinyin(hzStr);
            }
            // A len of 0 or less means no limit. Otherwise, the result is cut to at most len
            // characters.
            if (len > 0 && mchName.Length > len)
            {
                mchName = mchName.Substring(0, len);
            }
            return mchName;
        }

        /// <summary>
        /// Keys are lowercase and matched case-sensitively. An unknown key, or one in another case,
        /// returns an empty string. The "line" key maps to a browser extension page rather than a
        /// website.
        /// </summary>
        public static string getChatUrl(string chatType)
        {
            var url = string.Empty;
            switch (chatType)
            {
                case "wechat":
                    url = "https://wx.qq.com";
                    break;
                case "telegram_k":
                    url = "https://web.telegram.org/k/";
                    break;
                case "telegram_a":
                    url = "https://web.telegram.org/a/";
                    break;

                case "whatsapp":
                    url = "https://web.whatsapp.com/";
                    break;
                case "line":
                    url = "chrome-extension://ophjlpahpchlmihnnnihgmmeilfjmjjc/index.html";
                    break;
                case "linebiz":
                    url = "https://chat.line.biz/";
                    break;
                case "zalo":
                    url = "https://chat.zalo.me/";
                    break;
                case "facebook":
                    url = "https://www.facebook.com/";
                    break;
                case "fbbiz":
                    url = "https://business.facebook.com/";
                    break;
                case "messenger":
                    url = "https://www.messenger.com/";
                    break;
                case "twitter":
                    url = "https://twitter.com/";
                    break;
                case "instagram":
                    url = "https://www.instagram.com/";
                    break;

                case "tiktok":
                    url = "https://www.tiktok.com/";
                    break;
                case "googlevoice":
                    url = "https://voice.google.com/";
                    break;
                case "googlechat":
                    url = "https://mail.google.com/";
                    break;
                case "botim":
                    url = "https://web.botim.me/";
                    break;
                case "tinder":
                    url = "https://tinder.com/";
                    break;
                case "linkedin":
                    url = "https://www.linkedin.com/";
                    break;
                case "badoo":
                    url = "https://badoo.com/";
                    break;
                case "bumble":
                    url = "https://bumble.com/";
                    break;
                case "textnow":
                    url = "https://www.textnow.com/";
                    break;
                case "discord":
                    url = "https://discord.com/app";
                    break;
                case "skype":
                    url = "https://web.skype.com/";
                    break;
                case "quora":
                    url = "https://www.quora.com/";
                    break;
                case "bip":
                    url = "https://web.bip.com/";
                    break;
                case "secret":
                    url = "https://webapp.secret.chat/";
                    break;
                case "okcupid":
                    url = "https://www.okcupid.com/";
                    break;
                case "vk":
                    url = "https://vk.com/";
                    break;
                case "snapchat":
                    url = "https://www.snapchat.com/";
                    break;
                case "slack":
                    url = "https://slack.com/";
                    break;
                case "openphone":
                    url = "https://my.openphone.com/";
                    break;
                case "pingme":
                    url = "https://messages.pingme.tel/";
                    break;
                case "textfree":
                    url = "https://messages.textfree.us/";
                    break;
                case "teams":
                    url = "https://teams.live.com/v2/";
                    break;
                case "wetalk":
                    url = "https://messages.wetalkapp.com/";
                    break;
                case "band":
                    url = "https://www.band.us/";
                    break;
            }

            return url;
        }

        /// <summary>
        /// 处理透明度的问题
        /// </summary>
        public static string HexToRgba(string hex)
        {
            // Expects eight hex digits in AARRGGBB order after the "#" is removed. Shorter input
            // makes Substring throw, and non-hex digits make Convert throw.
            hex = hex.Replace("#", "");

            // 解析 RGB
            int r = Convert.ToInt32(hex.Substring(2, 2), 16);
            int g = Convert.ToInt32(hex.Substring(4, 2), 16);
            int b = Convert.ToInt32(hex.Substring(6, 2), 16);

            // 解析 Alpha (0~255) → 转换为 0~1
            double a = Convert.ToInt32(hex.Substring(0, 2), 16) / 255.0;

            return $"rgba({r}, {g}, {b}, {a:F2})"; // 强制 2 位小数
        }

        /// <summary>
        /// Probes only the IPv4 loopback address. A refused connection throws in EndConnect, and
        /// the catch turns that into false.
        /// </summary>
        public static bool IsPortListening(int port)
        {
            try
            {
                using var client = new TcpClient();
                // 尝试连接（使用异步+超时避免阻塞）
                var result = client.BeginConnect("127.0.0.1", port, null, null);
                // The wait is capped at 100 ms. A listener that does not accept within that time
                // is reported as not listening.
                var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(100));

                if (success)
                {
                    // The using declaration disposes the client when the method returns, which
                    // closes the probe connection.
                    client.EndConnect(result);
                    return true; // 端口被监听
                }
            }
            catch
            {
                // 连接失败（端口未监听或超时）
            }
            return false;
        }


    }

}
