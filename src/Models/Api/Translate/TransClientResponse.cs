/*
 * Reply for one translation. TransApi fills it from the server JSON, or builds it with success
 * false and message ERR100 when the request fails.
 */
namespace RalmeRo.Models.Api.Translate
{
    public class TransClientResponse
    {
        public bool success { get; set; }

        public string message { get; set; }= string.Empty;

        public string targetText { get; set; } = string.Empty;

        public string sourceLang { get; set; } = string.Empty;

        public string targetLang { get; set; } = string.Empty;

        public string remark { get; set; } = string.Empty;
    }
}
