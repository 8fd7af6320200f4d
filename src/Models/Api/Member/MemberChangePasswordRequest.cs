/*
 * Password change body serialized by MemberApi.changePassword; property names become the JSON keys
 * sent.
 */
namespace RalmeRo.Models.Api.Member
{
    public class MemberChangePasswordRequest
    {
        public string uid { get; set; } = string.Empty;

        public string token { get; set; } = string.Empty;

        public string oldpassword { get; set; } = string.Empty;

        public string newpassword { get; set; } = string.Empty;
    }
}
