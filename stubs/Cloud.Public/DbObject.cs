// Stand-in for the missing framework Cloud.Public: one row or one request (DbObject) and a list of them (DbArray).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cloud.Public
{
    /// <summary>
    /// 一行数据或一个请求：以列名为键的字典
    /// </summary>
    public class DbObject : Dictionary<string, object>
    {
        public DbObject() : base(StringComparer.OrdinalIgnoreCase) { }

        public object GetValue(string key)
        {
            return TryGetValue(key, out object value) && value != DBNull.Value ? value : null;
        }

        public string GetString(string key)
        {
            object value = GetValue(key);
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int GetInt32(string key)
        {
            return (int)GetInt64(key);
        }

        public long GetInt64(string key)
        {
            object value = GetValue(key);
            if (value == null || (value is string s && string.IsNullOrWhiteSpace(s)))
            {
                return 0;
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(string key)
        {
            object value = GetValue(key);
            if (value == null)
            {
                return DateTime.MinValue;
            }
            return value is DateTime d ? d : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }
    }

    /// <summary>
    /// 多行数据
    /// </summary>
    public class DbArray : List<DbObject>
    {
    }
}
