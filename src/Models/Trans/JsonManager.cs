/*
 * Envelopes that pair cached platform data with its fetch time, GetTime. PlatformHelper serializes
 * them to JSON files and compares that time with the clock to decide when to refetch.
 */
using Newtonsoft.Json;
using System.Reflection.Emit;
using RalmeRo.Models.Api.Platform;

namespace RalmeRo.Models.Trans
{
    public class TransPlatformListObj
    {
        public DateTime GetTime { get; set; } = DateTime.Now;
        public List<MemberPlatformInfo> items { get; set; } = new List<MemberPlatformInfo>();
    }
    public class TransMemberPlatformLangObj
    {
        public DateTime GetTime { get; set; } = DateTime.Now;
        public GetMemberPlatformLangResponse result { get; set; } = new GetMemberPlatformLangResponse();
    }
}
