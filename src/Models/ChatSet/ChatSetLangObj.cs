/*
 * Subset of a chat setting holding only its id, its title, and the own and target language and
 * colour pairs.
 */
using System;
namespace RalmeRo.Models.ChatSet;

public class ChatSetLangObj
{
    public string chatset_id { get; set; } = string.Empty;
    
    public string chatset_title { get; set; } = string.Empty;

    public string chatset_selflang { get; set; } = string.Empty;

    public string chatset_selfcolor { get; set; } = string.Empty;

    public String chatset_targetlang { get; set; } = string.Empty;

    public String chatset_targetcolor { get; set; } = string.Empty;

}
