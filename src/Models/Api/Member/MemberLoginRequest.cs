/*
 * Login body holding the username and password that MemberApi.memberLogin posts.
 */
namespace RalmeRo.Models.Api.Member
{
    public class MemberLoginRequest
    {
        public string username { get; set; } = string.Empty;

        public string password { get; set; } = string.Empty;
    }
}
