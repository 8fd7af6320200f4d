/*
 * JSON body for one translation: the text, the language pair, and the user, account and platform
 * it belongs to, all defaulting to empty strings.
 */
namespace RalmeRo.Models.Api.Translate
{
    public class TransClientRequest
    {
        public string userId { get; set; } = string.Empty;
        public string accountId  { get; set; } = string.Empty;

        public string platform { get; set; } = string.Empty;

        public string sourceTxt { get; set; } = string.Empty;

        public string  sourceLang { get; set; } = string.Empty;

        public string targetLang { get; set; } = string.Empty;
    }
}
