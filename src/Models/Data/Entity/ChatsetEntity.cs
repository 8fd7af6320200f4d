/*
 * Holds one chat entry's settings: its title, URL and type, switches such as open, group
 * translation and comments, and per-side language and colour choices. It also carries optional
 * proxy settings and a sort index.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 聊天设置 tbl_chatset
    /// </summary>
    public class ChatsetEntity
    {
        /// <summary>
        /// The id is not store-generated, so each new row needs a unique value set before saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long chatset_id { get; set; }
        /// <summary>
        /// This is a long, the same type as chatgroup_id.
        /// </summary>
        public long chatset_groupid { get; set; }
        public string chatset_uid { get; set; } = string.Empty;
        public string chatset_title { get; set; } = string.Empty;
        public string chatset_url { get; set; } = string.Empty;
        public string chatset_type { get; set; } = string.Empty;
        public bool chatset_iscustom { get; set; }
        public bool chatset_isopen { get; set; }
        public bool chatset_isgrouptrans { get; set; }
        public bool chatset_iscomment { get; set; }
        public string chatset_accountid { get; set; } = string.Empty;
        public string chatset_platform { get; set; } = string.Empty;
        public string chatset_selflang { get; set; } = string.Empty;
        public string chatset_selfcolor { get; set; } = string.Empty;
        public string chatset_targetlang { get; set; } = string.Empty;
        public string chatset_targetcolor { get; set; } = string.Empty;
        /// <summary>
        /// The proxy fields below are kept as strings. Even the port must be parsed before use.
        /// </summary>
        public bool chatset_isproxy { get; set; }
        public string chatset_proxytype { get; set; } = string.Empty;
        public string chatset_proxyhost { get; set; } = string.Empty;
        public string chatset_proxyport { get; set; } = string.Empty;
        public string chatset_proxyusername { get; set; } = string.Empty;
        public string chatset_proxypassword { get; set; } = string.Empty;
        /// <summary>
        /// This plain int sort index has no uniqueness rule here.
        /// </summary>
        public int chatset_inx { get; set; }
        public DateTime chatset_updatetime { get; set; } = DateTime.Now;
    }
}
