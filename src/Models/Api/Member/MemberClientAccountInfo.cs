/*
 * Account details returned by the account lookup: platform, platform code and account id.
 */
namespace RalmeRo.Models.Api.Member
{
    public class MemberClientAccountInfo
    {
        public string platform { get; set; } = string.Empty;

        public string platcode { get; set; } = string.Empty;

        public string accountid { get; set; } = string.Empty;
    }
}
