/*
 * Settings for adding chat entries: chat type, platform and group, translation switches, the own
 * and target language and colour pairs, optional proxy details, and a count.
 */
using System;

namespace RalmeRo.Models.ChatSet;

public class ChatSetAddObj
{
    public string ChatType { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public long GroupId { get; set; }

    /// <summary>
    /// Translation is on by default, while group translation and proxy start off.
    /// </summary>
    public bool IsOpenTrans { get; set; } = true;
    public bool IsGroupTrans { get; set; } = false;
    public bool IsProxy { get; set; } = false;
    
    public string SelfLang { get; set; } = string.Empty;

    public string SelfColor { get; set; } = string.Empty;

    public string TargetLang { get; set; } = string.Empty;

    public string TargetColor { get; set; } = string.Empty;

    /// <summary>
    /// The proxy type starts empty here, whereas ChatSetBaseObj defaults it to http.
    /// </summary>
    public String ProxyType { get; set; } = string.Empty;

    public String ProxyHost { get; set; } = string.Empty;

    /// <summary>
    /// The port is held as a string, matching the other chat setting records.
    /// </summary>
    public String ProxyPort { get; set; } = string.Empty;

    public String ProxyUsername { get; set; } = string.Empty;

    public String ProxyPassword { get; set; } = string.Empty;

    public int AddNum { get; set; }
}
