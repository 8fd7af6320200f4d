using System;
using System.Collections.Generic;

namespace RalmeRo.Models.Api
{
    /*
    {
        "id": "string",
        "title": "string",
        "filepath": " string",
        "isdel": 0,
        "createtime": "2026-01-02T23:29:17.566Z"
    }
    */
    public class UploadFile
    {
        /// <summary>
        /// These nullable strings stay null when the JSON omits them.
        /// </summary>
        public string? id { get; set; }
        public string? title { get; set; }
        public string? filepath { get; set; }
        /// <summary>
        /// Flag stored as an integer. The sample shows 0.
        /// </summary>
        public Int32 isdel { get; set; }

        /// <summary>
        /// Defaults to local time when the object is built. Only a createtime in the JSON replaces
        /// it.
        /// </summary>
        public DateTime createtime { get; set; } = DateTime.Now;
    }

    /*
    {
      "success": true,
      "data": {
        "count": 0,
        "items": [
          {
            "id": "string",
            "title": "string",
            "filepath": " string",
            "isdel": 0,
            "createtime": "2026-01-02T23:29:17.611Z"
          }
        ]
      }
    }
    */
    public class UploadFileListResponse
    {
        public bool success { get; set; }
        /// <summary>
        /// No initializer, so this is null when the reply has no data. Check it before use.
        /// </summary>
        public UploadFileListInfo data { get; set; }

        public string? message { get; set; }
    }
    public class UploadFileListInfo
    {
        public Int32 count { get; set; }
        /// <summary>
        /// Also null when omitted. There is no empty-list default here.
        /// </summary>
        public List<UploadFile> items { get; set; }
    }

    /*
    {
      "success": true,
      "data": {
        "id": "string",
        "title": "string",
        "filepath": " string",
        "isdel": 0,
        "createtime": "2026-01-02T23:50:13.501Z"
      }
    }
    */
    public  class UploadFileInfoResponse
    {
        public bool success { get; set; }
        /// <summary>
        /// Null when the reply carries no data.
        /// </summary>
        public UploadFile data { get; set; }

        /// <summary>
        /// Defaults to the upload-failure text, so it stays when the server sends no message.
        /// </summary>
        public string  message { get; set; } = "上传失败!";
    }


    /*
    {
      "userid": "string",
      "isedit": true,
      "data": {
        "id": "string",
        "title": "string",
        "filepath": " string",
        "isdel": 0,
        "createtime": "2026-01-02T23:50:57.281Z"
      }
    }
    */
    public  class UploadFileEditRequest
    {
        /// <summary>
        /// These fields have no initializer and stay null unless set.
        /// </summary>
        public string userid { get; set; }
        /// <summary>
        /// Boolean flag as in the sample above.
        /// </summary>
        public bool isedit { get; set; }
        public UploadFile data { get; set; }
    }

    /*
    {
      "userid": "string",
      "id": "2f66b9e9-50b8-49b1-861e-1be18ea0be42"
    }
    */
    public class UploadFileDelRequest
    {
        /// <summary>
        /// Neither field has an initializer. Both are null until set.
        /// </summary>
        public string userid { get; set; }
        public string id { get; set; }
    }

    /*
    {
      "userid": "string",
      "id": "2f66b9e9-50b8-49b1-861e-1be18ea0be42"
    }
    */
    public class UploadFileGetRequest
    {
        /// <summary>
        /// Neither field has an initializer. Both are null until set.
        /// </summary>
        public string userid { get; set; }
        public string id { get; set; }
    }

    /*
    {
        "filedata": "Base64文件数据",
        "fileext": ".png",
        "filename": "tsxxx.png",
        "size": 108804,
        "count": 1
    }
    */
    public class FileUploadRequest
    {
        /// <summary>
        /// Holds the file as a Base64 string, per the sample above.
        /// </summary>
        public string filedata {  get; set; } = string.Empty;
        public string fileext { get; set; } = string.Empty;
        public string filename { get; set; } = string.Empty;
        public long size { get; set; } = 0;

        public Int32 count { get; set; } = 0;
    }

    /*
    {
      "succsss": true,
      "path": " string",
      "fileid": " string"
    }
    */
    public class FileUploadResponse
    {
        /// <summary>
        /// The property name matches the "succsss" key in the sample reply. Newtonsoft binds by
        /// name, so renaming it stops it from being filled.
        /// </summary>
        public bool succsss { get; set; }
    public string path { get; set; } = string.Empty;
        public string fileid { get; set; } = string.Empty;
        public string message { get; set; } = string.Empty;
    }

    /*
    {
        "fileid": " string"
    }
    */
    public class DownRequest
    {
        public string fileid { get; set; } = string.Empty;
    }
}
