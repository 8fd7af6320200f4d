/*
 * Holds one user's retention settings and an update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 会员设置(缓存天数) tbl_memberset
    /// </summary>
    public class MemberSetEntity
    {
        /// <summary>
        /// The user id string is the primary key, so each user has at most one row and Find(uid)
        /// can look it up.
        /// </summary>
        [Key]
        public string memberset_uid { get; set; } = string.Empty;
        public int memberset_cachedays { get; set; }
        public int memberset_trcachedays { get; set; }
        public DateTime memberset_updatetime { get; set; } = DateTime.Now;
    }
}
