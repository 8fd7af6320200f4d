/*
 * JSON body for a batch translation. It says who is asking (user, account and platform), lists the
 * source items, and gives one source and target language shared by every item.
 */
using System.Collections.Generic;
using System.IO.Pipes;
using RalmeRo.Models.Trans;

namespace RalmeRo.Models.Api.Translate
{
    public class TransClientBatchRequest
    {
        public string userId { get; set; } = string.Empty;

        public string accountId { get; set; } = string.Empty;

        public string platform { get; set; } = string.Empty;

        public List<BatchTransMessageRequestItem> sourceTxtList { get; set; } = new List<BatchTransMessageRequestItem>();

        public string sourceLang { get; set; } = string.Empty;

        public string targetLang { get; set; } = string.Empty;
    }
}
