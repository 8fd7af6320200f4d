/*
 * Plain data holders for batch translation requests and their results, chat log entries, and
 * translation cache entries; none of them has behaviour.
 */
namespace RalmeRo.Models.Trans
{
    /// <summary>
    /// 批量翻译请求对象输出对象(标本)
    /// </summary>
    public class TransBatchSourceInfo
    {
        /// <summary>
        /// Every string starts as empty rather than null, so a freshly built object serialises with
        /// "" values.
        /// </summary>
        public string userid { get; set; } = string.Empty;
        public string accountid { get; set; } = string.Empty;
        public string platform { get; set; } = string.Empty;
        public string sourceLang { get; set; } = string.Empty;
        public string targetLang { get; set; } = string.Empty;
        /// <summary>
        /// The item list starts empty, so a request can be filled item by item without a null
        /// check.
        /// </summary>
        public List<BatchTransMessageRequestItem> sourceItems { get; set; } = new List<BatchTransMessageRequestItem>();
        public string chatid { get; set; } = string.Empty;
        public string pageid { get; set; } = string.Empty;
        public string messageid { get; set; } = string.Empty;
    }
    /// <summary>
    /// json 转换的对象
    /// </summary>
    public class BatchTransMessageRequestItem
    {
        /// <summary>
        /// inx numbers an item within a batch; the response item carries a field of the same name.
        /// </summary>
        public int inx { get; set; }
        public string sendtype { get; set; } = string.Empty;
        public string sourceText { get; set; } = string.Empty;
    }

    /// <summary>
    /// json 转换的对象
    /// </summary>
    public class BatchTransMessageResponseItem
    {
        public int inx { get; set; } = 0;
        public string sourceText { get; set; } = string.Empty;
        public string targetText { get; set; } = string.Empty;
    }

    public class ChatLogItemObj
    {
        /// <summary>
        /// chattype has no initialiser, so it defaults to 0.
        /// </summary>
        public int chattype { get; set; }
        public string userId { get; set; } = string.Empty;
        public string chatId { get; set; } = string.Empty;
        public string pageId { get; set; } = string.Empty;
        public string sourceText { get; set; } = string.Empty;
        public string targetText { get; set; } = string.Empty;
    }

   /// <summary>
   /// 翻译缓存对象
   /// </summary>
    public class ChatCacheItemObj
    {
        /// <summary>
        /// The fields pair a user and platform with a source and target language plus both texts.
        /// </summary>
        public string userId { get; set; } = string.Empty;
        public string platform { get; set; } = string.Empty;
        public string sourceLang { get; set; } = string.Empty;
        public string targetLang { get; set; } = string.Empty;
        public string sourceText { get; set; } = string.Empty;
        public string targetText { get; set; } = string.Empty;
    }
}
