/*
 * Value and text pair for a drop-down entry; both start empty.
 */
namespace RalmeRo.Models
{
    /// <summary>
    /// 下拉选项
    /// </summary>
    public class ComboOption
    {
        public string Value { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }
}
