/*
 * Tree node entry pairing a numeric id with a name.
 */
namespace RalmeRo.Models.ChatSet;

public class chatsetTreeNodeItem
{
    public long id { get; set; }
    
    public string name { get; set; } = string.Empty;
}
