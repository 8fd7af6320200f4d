/*
 * Login reply: success and message, plus uid, token, name, the issub flag and expires, a DateTime
 * parsed from the JSON.
 */
using System;

namespace RalmeRo.Models.Api.Member
{
    public class MemberLoginResponse
    {
        public bool success { get; set; }

        public string message { get; set; } = string.Empty;

        public string uid { get; set; } = string.Empty;

        public string token { get; set; } = string.Empty;

        public string name { get; set; } = string.Empty;

        public bool issub { get; set; }

        public DateTime expires { get; set; }
    }
}
