/*
 * Reply to the account lookup: success flag, message and account details, non-null by default.
 */
namespace RalmeRo.Models.Api.Member
{
    public class GetMemberAccountInfoResponse
    {
        public bool success { get; set; }

        public string message { get; set; } = string.Empty;

        public MemberClientAccountInfo info { get; set; } = new MemberClientAccountInfo();
    }
}
