/*
 * Holds a remembered username and password, plus a flag for whether to remember them.
 */
namespace RalmeRo.Models.Data
{
    /// <summary>
    /// 记忆的登入账号
    /// </summary>
    public class RemindLoginInfo
    {
        public string username { get; set; } = string.Empty;
        public string password { get; set; } = string.Empty;
        public bool isremind { get; set; }
    }
}
