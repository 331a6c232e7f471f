// Stand-in for the missing framework Cloud.Public: the database access classes.
// It stands in for SQL Server too: the project's T-SQL runs on SQLite (Microsoft.Data.Sqlite), changed on the way by TSql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Cloud.Public.Entity;
using Microsoft.Data.Sqlite;

namespace Cloud.Public
{
    /// <summary>
    /// 数据库操作基类
    /// </summary>
    public abstract class DbBase
    {
        public abstract DbObject QueryItem(string sql, object param);
        public abstract int Insert(string table, object data);
        public abstract int Execute(string sql, object param);
        public abstract int Update(string table, object data, object where);
        public abstract DataTable QueryTable(string sql, object param);
    }

    /// <summary>
    /// 数据库操作类：一个 SQLite 连接，在其生命期内保持打开（临时表依赖它）
    /// </summary>
    public class DbFactory : DbBase, IDisposable
    {
        private readonly SqliteConnection connection;

        public DbFactory(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
            connection.CreateFunction("func_id", () => Guid.NewGuid().ToString("N"), false);
            connection.CreateFunction("func_newid", () => Guid.NewGuid().ToString("N"), false);
            connection.CreateFunction("DATEADD", (string part, object number, object date) => DateAdd(part, number, date), false);
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public DbArray Query(string sql, object param)
        {
            DbArray rows = new DbArray();
            Run(sql, param, reader =>
            {
                rows.Clear();
                while (reader.Read())
                {
                    DbObject row = new DbObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // 同名列只取第一列
                        row.TryAdd(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                    rows.Add(row);
                }
            });
            return rows;
        }

        public override DbObject QueryItem(string sql, object param)
        {
            DbArray rows = Query(sql, param);
            return rows.Count > 0 ? rows[0] : new DbObject();
        }

        public override DataTable QueryTable(string sql, object param)
        {
            DataTable table = new DataTable();
            Run(sql, param, reader =>
            {
                table = new DataTable();
                table.Load(reader);
            });
            return table;
        }

        public bool ExistsSql(string sql, object param)
        {
            return Query(sql, param).Count > 0;
        }

        public override int Execute(string sql, object param)
        {
            return Run(sql, param, null);
        }

        public override int Insert(string table, object data)
        {
            List<string> keys = Values(data).Select(x => x.Key).ToList();
            return Execute("INSERT INTO " + table + " (" + string.Join(",", keys) + ") VALUES (" + string.Join(",", keys.Select(x => "@" + x)) + ")", data);
        }

        public override int Update(string table, object data, object where)
        {
            DbObject param = new DbObject();
            foreach (var pair in Values(data))
            {
                param.Add(pair.Key, pair.Value);
            }
            string sets = string.Join(",", param.Keys.Select(x => x + "=@" + x));
            foreach (var pair in Values(where))
            {
                param.Add("w_" + pair.Key, pair.Value);
            }
            return Execute("UPDATE " + table + " SET " + sets + Where(where, "w_"), param);
        }

        public int Delete(string table, object where)
        {
            return Execute("DELETE FROM " + table + Where(where, ""), where);
        }

        /// <summary>
        /// 分页查询：按 PrimaryKey 排序取第 PageIndex 页，并给出总行数
        /// </summary>
        public DbPageTable PageQuery(DbPageTable pt, object param)
        {
            pt.RecordCount = QueryItem("SELECT COUNT(*) AS record_count FROM (\n" + pt.Sql + "\n) AS page_data", param).GetInt32("record_count");
            pt.Data = Query("SELECT * FROM (\n" + pt.Sql + "\n) AS page_data ORDER BY " + pt.PrimaryKey
                + " LIMIT " + pt.PageSize + " OFFSET " + (Math.Max(pt.PageIndex, 1) - 1) * pt.PageSize, param);
            return pt;
        }

        private static string Where(object where, string prefix)
        {
            return " WHERE " + string.Join(" AND ", Values(where).Select(x => x.Key + "=@" + prefix + x.Key));
        }

        private int Run(string sql, object param, Action<SqliteDataReader> read)
        {
            int changes = 0;
            foreach (string statement in TSql.ToSqlite(sql))
            {
                using SqliteCommand command = connection.CreateCommand();
                command.CommandText = statement;
                foreach (var pair in Values(param))
                {
                    command.Parameters.AddWithValue("@" + pair.Key, ToDb(pair.Value));
                }
                if (read == null)
                {
                    changes += command.ExecuteNonQuery();
                    continue;
                }
                using SqliteDataReader reader = command.ExecuteReader();
                if (reader.FieldCount > 0)
                {
                    read(reader);
                }
            }
            return changes;
        }

        /// <summary>
        /// 参数：匿名对象的属性或 DbObject 的键值
        /// </summary>
        private static IEnumerable<KeyValuePair<string, object>> Values(object param)
        {
            if (param == null)
            {
                return Enumerable.Empty<KeyValuePair<string, object>>();
            }
            if (param is IDictionary<string, object> dictionary)
            {
                return dictionary;
            }
            return param.GetType().GetProperties().Select(x => new KeyValuePair<string, object>(x.Name, x.GetValue(param)));
        }

        private static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime date:
                    // Dates are stored as text to the whole second, so milliseconds are lost,
                    // while SQL Server's datetime keeps them.
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case decimal number:
                    // Decimals go in as doubles, so an exact decimal value can come back rounded,
                    // unlike a SQL Server decimal column.
                    return (double)number;
                case bool flag:
                    return flag ? 1 : 0;
                case Enum item:
                    return Convert.ToInt32(item);
                default:
                    return value;
            }
        }

        /// <summary>
        /// T-SQL 的 DATEADD，只用到按天加减；日期可为库里的文本或本机格式的日期字符串
        /// </summary>
        private static string DateAdd(string part, object number, object date)
        {
            if (number == null || date == null)
            {
                return null;
            }
            // Only day parts are accepted here; month, year or hour parts throw
            // NotSupportedException, while SQL Server's DATEADD supports them.
            if (!new[] { "dd", "d", "day" }.Contains(part.ToLowerInvariant()))
            {
                throw new NotSupportedException("DATEADD " + part);
            }
            // The result is text in the same format as stored dates, while SQL Server's DATEADD
            // returns a datetime.
            return DateTime.Parse(Convert.ToString(date, CultureInfo.InvariantCulture), CultureInfo.CurrentCulture)
                .AddDays(Convert.ToDouble(number, CultureInfo.InvariantCulture)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
