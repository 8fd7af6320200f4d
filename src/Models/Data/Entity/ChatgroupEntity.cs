/*
 * Holds a named chat group owned by a user, with a sort index, a code, detail text and an update
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 聊天分组 tbl_chatgroup
    /// </summary>
    public class ChatgroupEntity
    {
        /// <summary>
        /// The key must be supplied by the caller because the database does not generate it.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long chatgroup_id { get; set; }
        public string chatgroup_uid { get; set; } = string.Empty;
        public string chatgroup_title { get; set; } = string.Empty;
        /// <summary>
        /// This is a plain int ordering value, and nothing here keeps it unique.
        /// </summary>
        public int chatgroup_inx { get; set; }
        public string chatgroup_code { get; set; } = string.Empty;
        public string chatgroup_detail { get; set; } = string.Empty;
        public DateTime chatgroup_updatetime { get; set; } = DateTime.Now;
    }
}
