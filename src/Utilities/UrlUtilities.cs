using System;
using System.Diagnostics;
using RalmeRo.Models;

namespace RalmeRo.Utilities
{
    /// <summary>
    /// 用系统浏览器打开网址
    /// </summary>
    internal class UrlUtilities
    {
        public static void OpenUrl(string url)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else if (OperatingSystem.IsMacOS())
                {
                    Process.Start("open", url);
                }
                else
                {
                    Process.Start("xdg-open", url);
                }
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "OpenUrl(" + url + ") error!");
            }
        }
    }
}
