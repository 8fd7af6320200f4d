/*
 * Deserialized batch translation reply. TransApi also builds it directly with success false and
 * message ERR100 when the call fails, in which case the item list stays empty.
 */
using System.Collections.Generic;
using System.IO.Pipes;
using RalmeRo.Models.Trans;

namespace RalmeRo.Models.Api.Translate
{
    public class TransClientBatchResponse
    {
        public bool success { get; set; }

        public string message { get; set; } = string.Empty;

        public List<BatchTransMessageResponseItem> targetTextList { get; set; } = new List<BatchTransMessageResponseItem>();

        public string sourceLang { get; set; } = string.Empty;

        public string targetLang { get; set; } = string.Empty;

        public string remark { get; set; } = string.Empty;
    }
}
