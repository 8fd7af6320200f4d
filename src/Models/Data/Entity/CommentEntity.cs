/*
 * Holds a customer note for one chat and customer code: a name, a phone number, a status number,
 * tag text and an update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 客户备注 tbl_comment，按聊天(comment_chatset)与客户编号保存
    /// </summary>
    public class CommentEntity
    {
        /// <summary>
        /// The id is not store-generated, so callers assign it before inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long comment_id { get; set; }
        public string comment_uid { get; set; } = string.Empty;
        /// <summary>
        /// This holds a long chat id, and comment_chatsetname keeps a copy of the chat's name
        /// beside it.
        /// </summary>
        public long comment_chatset { get; set; }
        public string comment_chatsetname { get; set; } = string.Empty;
        public string comment_usercode { get; set; } = string.Empty;
        public string comment_name { get; set; } = string.Empty;
        public string comment_phone { get; set; } = string.Empty;
        public int comment_status { get; set; }
        /// <summary>
        /// All tags are stored in one string, and nothing here fixes its format.
        /// </summary>
        public string comment_tags { get; set; } = string.Empty;
        public DateTime comment_updatetime { get; set; } = DateTime.Now;
    }
}
