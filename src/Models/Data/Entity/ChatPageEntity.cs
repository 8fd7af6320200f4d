/*
 * Stores the language settings of one page: the user's own language and the target language. The
 * row is keyed by user, chat, page, platform and account ids, with an update time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace RalmeRo.Models.Data.Entity
{
    /// <summary>
    /// 页面独立语言 tbl_chatpage
    /// </summary>
    public class ChatPageEntity
    {
        /// <summary>
        /// The id is not store-generated, so a distinct value has to be set before the row is
        /// added.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long chatpage_id { get; set; }
        public string chatpage_uid { get; set; } = string.Empty;
        public string chatpage_chatid { get; set; } = string.Empty;
        public string chatpage_pageid { get; set; } = string.Empty;
        public string chatpage_platform { get; set; } = string.Empty;
        public string chatpage_accountid { get; set; } = string.Empty;
        public string chatpage_selflang { get; set; } = string.Empty;
        public string chatpage_targetlang { get; set; } = string.Empty;
        public DateTime chatpage_updatetime { get; set; } = DateTime.Now;
    }
}
