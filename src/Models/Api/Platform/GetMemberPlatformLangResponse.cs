/*
 * Deserialized reply listing language code and text pairs. The list starts empty, so the failure
 * object that PlatformApi builds itself still has a list to loop over.
 */
using System.Collections.Generic;

namespace RalmeRo.Models.Api.Platform
{
    public class GetMemberPlatformLangResponse
    {
        public bool success { get; set; }

        public string message { get; set; } = string.Empty;

        public List<MemberPlatformLangInfo> items { get; set; } = new List<MemberPlatformLangInfo>();
    }

    public class MemberPlatformLangInfo
    {
        public string code { get; set; } = string.Empty;
        public string text { get; set; } = string.Empty;
    }
}
