/*
 * Base class for the data-access tests: each instance opens its own in-memory SQLite database,
 * loads schema.sql and then seed.sql from the output folder, and disposes the connection at the
 * end. Since xUnit creates a new instance for each fact, every test starts from a fresh copy of
 * the data. The helpers build filter objects and page requests, join a column into a comma list,
 * and flatten a bill's style, line and head rows into one string so that a whole bill is compared
 * in a single assertion.
 */
using System;
using System.IO;
using Cloud.Public;
using Cloud.Public.Entity;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    /// <summary>
    /// 测试库：内存 SQLite 上的 schema.sql 加测试数据
    /// </summary>
    public abstract class TestDb : IDisposable
    {
        /// <summary>
        /// The schema and seed are loaded through this same instance, because the data of SQLite's
        /// :memory: database is not shared with other connections.
        /// </summary>
        protected readonly DbFactory db = new DbFactory("Data Source=:memory:");

        protected TestDb()
        {
            // The schema must run first, since the seed rows need its tables.
            db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), null);
            db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")), null);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>
        /// 调用方给出的明细：A1、A2 属款式 S1，B1 属 S2 且数量为 0
        /// </summary>
        protected const string Sub = "SELECT 'A1' AS clothingid, 2 AS nums UNION ALL SELECT 'A2', 1 UNION ALL SELECT 'B1', 0";

        /// <summary>
        /// 单据明细：款式行 boxid:style_id:nums | 条码行 clothingid:nums:boxid | 表头 znums:spsums:jcsums:xpsums:jpsums
        /// </summary>
        protected string Lines(string table, string id)
        {
            // The table name is joined with the suffixes style and sub, so it must be a bill head
            // table, such as u_sell, that has both companion tables.
            var styles = db.Query("select boxid, style_id, nums from " + table + "style where code=@id order by boxid, style_id", new { id });
            var subs = db.Query("select b.clothingid, a.nums, c.boxid from " + table + "sub a join b_clothing b on a.clothing_id=b.id join "
                + table + "style c on a.style_code=c.id where a.code=@id order by 1", new { id });
            var head = db.QueryItem("select znums, spsums, jcsums, xpsums, jpsums from " + table + " where id=@id", new { id });
            // For example, "L00001:S1:1,L00001:S2:-2|A2:1:L00001,B1:-2:L00001|-1:90:40:100:50"
            // holds two style rows, two lines, and the head's five sums in column order.
            return string.Join(",", styles.ConvertAll(x => x["boxid"] + ":" + x["style_id"] + ":" + x["nums"])) + "|"
                + string.Join(",", subs.ConvertAll(x => x["clothingid"] + ":" + x["nums"] + ":" + x["boxid"])) + "|" + string.Join(":", head.Values);
        }

        /// <summary>
        /// 由 Sub 生成单据的款式行和条码行并汇总，再删去数量为 0 的明细
        /// </summary>
        protected void AssertBillFromSub(string table, string id, Action<string, string> addStyle, Action<string, string> addSub, Action<string> summary, Action<string> delete)
        {
            addStyle(Sub, id);
            addSub(Sub, id);
            summary(id);
            // Before the delete, B1's zero line and its style L0002 with 0 are still present, and
            // znums is 3 = 2 + 1.
            Assert.Equal("L0001:S1:3,L0002:S2:0|A1:2:L0001,A2:1:L0001,B1:0:L0002|3:300:120:300:150", Lines(table, id));
            delete(id);
            // After the delete only the zero-quantity line and its style are gone; the head sums
            // stay the same.
            Assert.Equal("L0001:S1:3|A1:2:L0001,A2:1:L0001|3:300:120:300:150", Lines(table, id));
        }

        protected static DbObject P(params string[] pairs)
        {
            DbObject p = new DbObject();
            // Reads pairs two at a time as key and value; an odd number of arguments throws when
            // the last key's value is read.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                p.Add(pairs[i], pairs[i + 1]);
            }
            return p;
        }

        protected static DbPageTable Page(int index = 1, int size = 20)
        {
            // By default this is page 1 with 20 rows per page.
            return new DbPageTable { PageIndex = index, PageSize = size };
        }

        protected static string Col(DbArray rows, string key)
        {
            // Reads each row's value as a string; an empty list gives an empty string.
            return string.Join(",", rows.ConvertAll(x => x.GetString(key)));
        }
    }
}
