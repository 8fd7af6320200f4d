/*
 * Full chat setting record with chatset_ prefixed names. It holds identifiers, group, title,
 * address and type, the custom and comment flags, account and platform, translation switches,
 * language and colour pairs, proxy details and an update time.
 */
using System;

namespace RalmeRo.Models.ChatSet
{
    public class ChatSetObj
    {
        public string chatset_id { get; set; } = string.Empty;

        public string chatset_uid { get; set; } = string.Empty;

        /// <summary>
        /// The group id is stored as a string here, while ChatSetBaseObj holds it as a long.
        /// </summary>
        public string chatset_groupid { get; set; } = string.Empty;

        public string chatset_title { get; set; } = string.Empty;

        public string chatset_url { get; set; } = string.Empty;

        public string chatset_type { get; set; } = string.Empty;

        public bool chatset_iscustom { get; set; } = false;

        public string chatset_accountid { get; set; } = string.Empty;

        public string chatset_platform { get; set; } = string.Empty;

        /// <summary>
        /// Every switch starts false, including translation, whereas ChatSetAddObj turns
        /// translation on by default.
        /// </summary>
        public bool chatset_isopen { get; set; } = false;

        public bool chatset_isgrouptrans { get; set; } = false;

        public bool chatset_iscomment { get; set; } = false;

        public string chatset_selflang { get; set; } = string.Empty;

        public string chatset_selfcolor { get; set; } = string.Empty;

        public string chatset_targetlang { get; set; } = string.Empty;

        public string chatset_targetcolor { get; set; } = string.Empty;

        public bool chatset_isproxy { get; set; }

        /// <summary>
        /// The proxy type starts empty here, while ChatSetBaseObj defaults it to http.
        /// </summary>
        public string chatset_proxytype { get; set; } = string.Empty;

        public string chatset_proxyhost { get; set; } = string.Empty;

        public String chatset_proxyport { get; set; } = string.Empty;

        public String chatset_proxyusername { get; set; } = string.Empty;

        public String chatset_proxypassword { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to the local time when the object is built, and is replaced whenever a caller
        /// or deserializer sets it.
        /// </summary>
        public DateTime chatset_updatetime { get; set; } = DateTime.Now;

    }
}
