/*
 * Holds one quick reply shown to the user: a pinyin initials string, a title and the text.
 */
namespace RalmeRo.Models.FastMessage
{
    /// <summary>
    /// 外发快捷回复的选项（拼音首字母、标题、内容）
    /// </summary>
    public class FastSendOutItem
    {
        public string Pinyin { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }
}
