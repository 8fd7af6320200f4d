/*
 * Request bodies for ChatSetApi. Each carries the user id plus the keys or payload that one
 * chatset action needs. Newtonsoft writes the lower-case property names as the JSON keys, so
 * renaming a property changes what the server receives. String fields default to empty and object
 * fields to new instances, so unset members serialize as empty values, not null.
 */
using System.Collections.Generic;
using RalmeRo.Models.ChatSet;

namespace RalmeRo.Models.Api.ChatSet
{
    public class ChatSetSaveRequest
    {
        public string userid { get; set; } = string.Empty;
        /// <summary>
        /// The whole chat-set record to save, sent as a nested object.
        /// </summary>
        public ChatSetObj saveinfo { get; set; } = new ChatSetObj();
    }

    public class ChatSetListRequest
    {
        public string userid { get; set; } = string.Empty;
    }

    public class ChatSetInfoRequest
    {
        public string userid { get; set; } = string.Empty;
        public string chatsetid { get; set; } = string.Empty;
    }

    public class ChatSetDelRequest
    {
        public string userid { get; set; } = string.Empty;
        public string chatsetid { get; set; } = string.Empty;
    }

    public class ChatSetNewTitleRequest
    {
        public string userid { get; set; } = string.Empty;
        /// <summary>
        /// The chat type the server should generate a new title for.
        /// </summary>
        public string chatset_type { get; set; } = string.Empty;
    }

    public class ChatSetGroupNewInfoRequest
    {
        public string userid { get; set; } = string.Empty;
    }

    public class ChatSetGroupInfoRequest
    {
        public string userid { get; set; } = string.Empty;
        public ChatSetGroupInfoObj saveinfo { get; set; } = new ChatSetGroupInfoObj();
    }

    public class GetChatSetGroupInfoRequest
    {
        public string userid { get; set; } = string.Empty;
        public string groupid { get; set; } = string.Empty;
    }

    public class ChatSetGroupListRequest
    {
        public string userid { get; set; } = string.Empty;
    }

    public class DelChatSetGroupInfoRequest
    {
        public string userid { get; set; } = string.Empty;
        public string groupid { get; set; } = string.Empty;
    }

    public class GetChatsetChgGroupComboxStoreRequest
    {
        public string userid { get; set; } = string.Empty;
        public string chatsetid { get; set; } = string.Empty;
    }

    public class SaveChatsetChgGroupRequest
    {
        public string userid { get; set; } = string.Empty;
        public string chatsetid { get; set; } = string.Empty;
        /// <summary>
        /// Target group for the chat named by chatsetid.
        /// </summary>
        public string newgroupid { get; set; } = string.Empty;
    }

    /// <summary>
    /// 本地保存分组（id 为 0 时新增）
    /// </summary>
    public class ChatSetGroupSaveInfo
    {
        /// <summary>
        /// Numeric id here, while the server-facing group objects carry ids as strings.
        /// </summary>
        public long chatsetgroup_id { get; set; }
        public string chatsetgroup_title { get; set; } = string.Empty;
        public int chatsetgroup_inx { get; set; }
        public string chatsetgroup_detail { get; set; } = string.Empty;
    }

    /// <summary>
    /// 数量统计上传
    /// </summary>
    public class CountChatsetRequest
    {
        public string userid { get; set; } = string.Empty;
        /// <summary>
        /// One entry per chat type with its count; an empty list is sent as an empty JSON array.
        /// </summary>
        public List<CountChatsetItem> list { get; set; } = new List<CountChatsetItem>();
    }

    public class CountChatsetItem
    {
        public string chattype { get; set; } = string.Empty;
        public int num { get; set; }
    }
}
