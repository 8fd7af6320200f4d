/*
 * Plain data carriers for notes. CommentSearchItem is one search row whose fields are all strings
 * that default to empty, and CommentExportInfo holds the filter settings for an export.
 */
using System;
using System.Collections.Generic;

namespace RalmeRo.Models.Comment
{
    public class CommentSearchItem
    {
        public string comment_id { get; set; } = string.Empty;
        public string comment_chatset { get; set; } = string.Empty;
        public string comment_chatsetname { get; set; } = string.Empty;
        public string comment_usercode { get; set; } = string.Empty;
        public string comment_name { get; set; } = string.Empty;
        public string comment_phone { get; set; } = string.Empty;
        public string comment_status { get; set; } = string.Empty;
        public string comment_tags { get; set; } = string.Empty;
        /// <summary>
        /// The update time is kept as a string, so no date parsing or formatting happens here.
        /// </summary>
        public string comment_updatetime { get; set; } = string.Empty;
    }

    /// <summary>
    /// Export filter; commentItems may be null, and startTime/endTime and statusItems narrow which
    /// notes are chosen.
    /// </summary>
    public class CommentExportInfo
    {

        /// <summary>
        /// uId, statusItems and searchKey have no initialisers, so each is null until assigned.
        /// </summary>
        public string uId { get; set; }
        public bool isAll { get; set; }
        public List<long>? commentItems { get; set; }
        /// <summary>
        /// DateTime defaults to DateTime.MinValue when startTime or endTime is not set.
        /// </summary>
        public DateTime startTime { get; set; }
        public DateTime endTime { get; set; }
        public List<int> statusItems { get; set; }
        public string searchKey { get; set; }
    }
}
