/*
 * Plain response shapes for server calls. SaveResponse wraps a DataResult with a row count, and
 * BoolResponse carries a flag. Both default message to "ok" and type to "success", and code starts
 * at 0, so a freshly built object looks successful until its fields are set.
 */
using System;

namespace RalmeRo.Models.Api
{
    /// <summary>
    /// 保存返回结果模型
    /// </summary>
    public class SaveResponse
    {
        public   Int32 code { get; set; }

        public string message { get; set; } = "ok";

        public string type { get; set; } = "success";

        public DataResult result { get; set; } = new DataResult(); 
    }


    /// <summary>
    /// 保存删除返回Bool结果模型
    /// </summary>
    public class BoolResponse
    {
        public Int32 code { get; set; }
        public bool result { get; set; }

        public string message { get; set; } = "ok";

        public string type { get; set; } = "success";
    }

    /// <summary>
    /// 保存返回的结果
    /// </summary>
    public class DataResult
    {
        public int rows { get; set; }

        public string message { get; set; } = string.Empty;
    }
    /// <summary>
    /// Unlike the other types here, ApiResponse has a nullable message with no default.
    /// </summary>
    class ApiResponse
    {
        public bool success { get; set; }

        public string? message { get; set; }
    }
}
