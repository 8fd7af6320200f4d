/*
 * Holds one cached translation: the source text and its target text for a user, a platform and a
 * language pair. It also records a hit count and the last update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 翻译缓存 tbl_chatcache
    /// </summary>
    public class ChatCacheEntity
    {
        /// <summary>
        /// The key is not store-generated, so each new row needs a distinct chatcache_id assigned
        /// before saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long chatcache_id { get; set; }
        public string chatcache_uid { get; set; } = string.Empty;
        public string chatcache_platform { get; set; } = string.Empty;
        public string chatcache_sourcelang { get; set; } = string.Empty;
        public string chatcache_targetlang { get; set; } = string.Empty;
        public string chatcache_source { get; set; } = string.Empty;
        public string chatcache_target { get; set; } = string.Empty;
        /// <summary>
        /// getCacheTarget increments this count by one on each cache hit.
        /// </summary>
        public int chatcache_times { get; set; }
        public DateTime chatcache_updatetime { get; set; } = DateTime.Now;
    }
}
