/*
 * Request body, serialized to JSON by PlatformApi, that asks for the platform languages of one
 * account.
 */
namespace RalmeRo.Models.Api.Platform
{
    public class GetMemberPlatformLangRequest
    {
        public string accountid { get; set; } = string.Empty;

        public string sourceLang { get; set; } = string.Empty;
    }
}
