/*
 * Reply shapes deserialized by ChatSetApi; most share a success flag and a message beside the
 * payload. Because of the initializers, a JSON reply that omits a field still leaves an empty
 * string or list. Callers can iterate without null checks unless the server sends an explicit
 * null.
 */
using System.Collections.Generic;
using RalmeRo.Models.ChatSet;

namespace RalmeRo.Models.Api.ChatSet
{
    public class ChatSetSaveResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Id of the chat that was saved, as a string.
        /// </summary>
        public string chatsetid { get; set; } = string.Empty;
    }

    public class ChatSetListResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        public List<ChatSetObj> items { get; set; } = new List<ChatSetObj>();
    }

    public class ChatSetNavListResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        public List<ChatSetObj> items { get; set; } = new List<ChatSetObj>();
    }

    public class ChatSetInfoResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to an empty ChatSetObj, so a reply lacking it still has an info object to read.
        /// </summary>
        public ChatSetObj info { get; set; } = new ChatSetObj();
    }

    public class ChatSetNewTitleResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        public string title { get; set; } = string.Empty;
    }

    public class ChatSetGroupNewInfoResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Suggested title and index for a group that is about to be created.
        /// </summary>
        public string newtitle { get; set; } = string.Empty;
        public int newindex { get; set; }
    }

    public class ChatSetGroupSaveResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Id of the saved group.
        /// </summary>
        public string groupid { get; set; } = string.Empty;
    }

    public class ChatSetGroupInfoResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Group id arrives as a string, unlike the long id in ChatSetGroupSaveInfo.
        /// </summary>
        public string chatsetgroup_id { get; set; } = string.Empty;
        public int chatsetgroup_inx { get; set; }
        public string chatsetgroup_title { get; set; } = string.Empty;
        public string chatsetgroup_code { get; set; } = string.Empty;
        public string chatsetgroup_detail { get; set; } = string.Empty;
    }

    /// <summary>
    /// Same fields as the single-group reply, plus the chats in that group.
    /// </summary>
    public class ChatSetGroupAllInfoResponse : ChatSetGroupInfoResponse
    {
        public List<ChatSetObj> chatsetitems { get; set; } = new List<ChatSetObj>();
    }

    public class ChatSetGroupListResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        public List<ChatSetGroupInfoObj> items { get; set; } = new List<ChatSetGroupInfoObj>();
    }

    /// <summary>
    /// 分组信息（列表项，也作保存请求的内容）
    /// </summary>
    public class ChatSetGroupInfoObj
    {
        public string chatsetgroup_id { get; set; } = string.Empty;
        public string chatsetgroup_uid { get; set; } = string.Empty;
        public string chatsetgroup_title { get; set; } = string.Empty;
        public int chatsetgroup_inx { get; set; }
        public string chatsetgroup_code { get; set; } = string.Empty;
        public string chatsetgroup_detail { get; set; } = string.Empty;
        /// <summary>
        /// Chats belonging to the group; empty when the reply leaves it out.
        /// </summary>
        public List<ChatSetObj> chatsetitems { get; set; } = new List<ChatSetObj>();
    }

    public class ChatSetGroupComboStoreResponse
    {
        public bool success { get; set; }
        public string message { get; set; } = string.Empty;
        /// <summary>
        /// Entries for the change-group drop-down, each a value and its display text.
        /// </summary>
        public List<ChatSetGroupComboStoreItem> groupstore { get; set; } = new List<ChatSetGroupComboStoreItem>();
    }

    public class ChatSetGroupComboStoreItem
    {
        public string value { get; set; } = string.Empty;
        public string text { get; set; } = string.Empty;
    }
}
