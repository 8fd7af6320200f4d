/*
 * Holds a quick-reply message for a user: a code, a title and the text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 快捷回复 tbl_message
    /// </summary>
    public class FastMessageEntity
    {
        /// <summary>
        /// The id is not store-generated, so each new message needs a unique value before insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long message_id { get; set; }
        public string message_uid { get; set; } = string.Empty;
        public string message_code { get; set; } = string.Empty;
        public string message_title { get; set; } = string.Empty;
        public string message_text { get; set; } = string.Empty;
    }
}
