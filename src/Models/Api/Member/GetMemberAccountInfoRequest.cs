/*
 * Request body pairing the member user id with the account to look up.
 */
namespace RalmeRo.Models.Api.Member
{
    public class GetMemberAccountInfoRequest
    {
        public string userid { get; set; } = string.Empty;

        public string accountid { get; set; } = string.Empty;
    }
}
