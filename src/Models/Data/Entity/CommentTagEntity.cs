/*
 * Holds one note tag value per row for a user, with an update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 客户备注标签 tbl_tag
    /// </summary>
    public class CommentTagEntity
    {
        /// <summary>
        /// Unlike the other entities, this long key has no DatabaseGenerated(None), so EF Core's
        /// convention treats it as generated on insert.
        /// </summary>
        [Key]
        public long tag_id { get; set; }
        public string tag_uid { get; set; } = string.Empty;
        public string tag_value { get; set; } = string.Empty;
        public DateTime tag_updatetime { get; set; } = DateTime.Now;
    }
}
