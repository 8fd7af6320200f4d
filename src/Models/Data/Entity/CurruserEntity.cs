/*
 * Holds the logged-in account: a token, a name, sub-account and active flags, and an expiry time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 当前登入账号 tbl_curruser
    /// </summary>
    public class CurruserEntity
    {
        /// <summary>
        /// The id is not store-generated and must be assigned before saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long curruser_id { get; set; }
        public string curruser_uid { get; set; } = string.Empty;
        public string curruser_token { get; set; } = string.Empty;
        public string curruser_name { get; set; } = string.Empty;
        public bool curruser_issub { get; set; }
        public bool curruser_isactive { get; set; }
        /// <summary>
        /// This defaults to the construction time, so a new object counts as already expiring
        /// unless it is set.
        /// </summary>
        public DateTime curruser_expires { get; set; } = DateTime.Now;
    }
}
