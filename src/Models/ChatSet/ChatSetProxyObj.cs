/*
 * Subset of a chat setting holding only its id, the proxy switch, and the proxy type, host, port,
 * user name and password. The port is kept as a string, and the proxy type starts empty.
 */
using System;

namespace RalmeRo.Models.ChatSet;

public class ChatSetProxyObj
{
    public bool chatset_isproxy { get; set; }

    public string chatset_id { get; set; } = string.Empty;

    public string chatset_proxytype { get; set; } = string.Empty;

    public string chatset_proxyhost { get; set; } = string.Empty;

    public String chatset_proxyport { get; set; } = string.Empty;

    public String chatset_proxyusername { get; set; } = string.Empty;

    public String chatset_proxypassword { get; set; } = string.Empty;

}
