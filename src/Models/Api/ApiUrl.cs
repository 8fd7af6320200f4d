/*
 * Holds fixed endpoint addresses: a base address, and full upload-file endpoints built on it.
 * PlatformApi, ScriptApi and TransApi compare the local server address against the base address to
 * decide whether to rebuild their paths.
 */
namespace RalmeRo.Models.Api
{
    class ApiUrl
    {
        public const string API_WEB_URL = "https://api.example/";

        public const string API_UPLOADFILE_ALL = "https://api.example/uploadfile/getall";
        public const string API_UPLOADFILE_SAVE = "https://api.example/uploadfile/save";
        public const string API_UPLOADFILE_GET = "https://api.example/uploadfile/get";
        public const string API_UPLOADFILE_DEL = "https://api.example/uploadfile/del";
        public const string API_UPLOADFILE_UPLOAD = "https://api.example/uploadfile/upload";
        public const string API_UPLOADFILE_DOWNLOAD = "https://api.example/uploadfile/download";
    }
}
