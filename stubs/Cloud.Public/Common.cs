// Stand-in for the missing framework Cloud.Public: result entity, parameters, exception, operation log and JSON helper.
using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Cloud.Public
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class CloudDataEntity
    {
        public bool Success { get; set; }
        public string MessageInfo { get; set; }
        public int RecordCount { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 接口参数
    /// </summary>
    public class CloudParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 业务校验不通过时抛出的异常
    /// </summary>
    public class ResultException : Exception
    {
        public ResultException(string message) : base(message) { }
    }

    /// <summary>
    /// 操作日志类型
    /// </summary>
    public enum EnumLogType2
    {
        check,
        un_check
    }

    /// <summary>
    /// 操作日志：每次操作在程序目录的 operation.log 中写一行
    /// </summary>
    public static class LogHelper2
    {
        private static readonly object locker = new object();

        public static void Add(string userName, int menuId, EnumLogType2 logType, string id, string code, DateTime date, string json)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), userName, menuId, logType, id, code, date.ToString("yyyy-MM-dd HH:mm:ss"), json);
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "operation.log"), line + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// JSON 转换
    /// </summary>
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ModelToJson(object model)
        {
            return JsonSerializer.Serialize(model, options);
        }
    }
}
