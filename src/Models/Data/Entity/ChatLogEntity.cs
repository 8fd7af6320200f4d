/*
 * Holds one translation history row: the source and target text tied to a user, a chat and a page,
 * with a type number and a creation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 翻译历史 tbl_chatlog
    /// </summary>
    public class ChatLogEntity
    {
        /// <summary>
        /// The id is not store-generated, so the caller must assign a unique value before
        /// inserting.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long chatlog_id { get; set; }
        public string chatlog_uid { get; set; } = string.Empty;
        public string chatlog_chatid { get; set; } = string.Empty;
        public string chatlog_pageid { get; set; } = string.Empty;
        public int chatlog_type { get; set; }
        public string chatlog_source { get; set; } = string.Empty;
        public string chatlog_target { get; set; } = string.Empty;
        public DateTime chatlog_createtime { get; set; } = DateTime.Now;
    }
}
