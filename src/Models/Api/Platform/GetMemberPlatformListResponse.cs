/*
 * Deserialized reply listing the platforms tied to a user, each with account, user and platform
 * identifiers. The list starts empty, so the failure object that PlatformApi builds in its catch
 * still has a usable list.
 */
using System.Collections.Generic;

namespace RalmeRo.Models.Api.Platform
{
    public class GetMemberPlatformListResponse
    {
        public bool success { get; set; }

        public string message { get; set; } = string.Empty;

        public List<MemberPlatformInfo> items { get; set; } = new List<MemberPlatformInfo>();
    }

    public class MemberPlatformInfo
    {
        public string accountid { get; set; } = string.Empty;
        public string userid { get; set; } = string.Empty;

        public string platcode { get; set; } = string.Empty;
        public string platform { get; set; } = string.Empty;
    }
}
