/*
 * Flat record of one chat setting using chatset_ prefixed names. It holds the group, the on/off
 * switches for translation, group translation and proxy, identifiers, title and type, account and
 * platform, the language and colour pairs, and the proxy details.
 */
using System;

namespace RalmeRo.Models.ChatSet;

public class ChatSetBaseObj
{
    /// <summary>
    /// The group id is a long here but a string in ChatSetObj, so values moved between the two need
    /// converting.
    /// </summary>
    public long chatset_groupid { get; set; }
    
    /// <summary>
    /// All three switches have no initializer, so they start false, unlike ChatSetAddObj where
    /// translation starts on.
    /// </summary>
    public bool chatset_isopen { get; set; }
    
    public bool chatset_isgrouptrans { get; set; }

    public bool chatset_isproxy { get; set; }

    public string chatset_id { get; set; } = string.Empty;
    
    public string chatset_uid { get; set; } = string.Empty;

    public string chatset_title { get; set; } = string.Empty;

    public string chatset_type { get; set; } = string.Empty;

    public string chatset_accountid { get; set; } = string.Empty;

    public string chatset_platform { get; set; } = string.Empty;
    
    public string chatset_selflang { get; set; } = string.Empty;

    public string chatset_selfcolor { get; set; } = string.Empty;

    public String chatset_targetlang { get; set; } = string.Empty;

    public String chatset_targetcolor { get; set; } = string.Empty;

    /// <summary>
    /// The proxy type defaults to http, unlike ChatSetObj and ChatSetProxyObj where it starts
    /// empty.
    /// </summary>
    public String chatset_proxytype { get; set; } = "http";

    public String chatset_proxyhost { get; set; } = string.Empty;

    public String chatset_proxyport { get; set; } = string.Empty;

    public String chatset_proxyusername { get; set; } = string.Empty;

    public String chatset_proxypassword { get; set; } = string.Empty;
}
