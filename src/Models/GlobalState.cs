/*
 * Static flags shared by every chat page. The right panel starts open, the bottom panel starts
 * closed, and the tab index starts at 0.
 */
namespace RalmeRo.Models
{
    /// <summary>
    /// 所有聊天页共用的界面状态
    /// </summary>
    internal static class GlobalState
    {
        public static bool IsChatRightOpen { get; set; } = true;
        public static bool IsChatBottomOpen { get; set; }
        public static int ChatRightTabInx { get; set; }
    }
}
