/*
 * JSON body for the script request, carrying the script code and a version label that ScriptApi
 * sets.
 */
namespace RalmeRo.Models.Api.Script
{
    public class ScriptPostRequest
    {
        public string ver { get; set; } = string.Empty;

        public string code { get; set; } = string.Empty;
    }
}
