/*
 * Request body holding the user id whose platform list PlatformApi asks for.
 */
namespace RalmeRo.Models.Api.Platform
{
    public class GetMemberPlatformRequest
    {
        public string userid { get; set; } = string.Empty;
    }
}
