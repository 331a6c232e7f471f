using System;
using System.IO;
using Cloud.Public;
using Cloud.Public.Entity;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    /// <summary>
    /// 测试库：内存 SQLite 上的 schema.sql 加测试数据
    /// </summary>
    public abstract class TestDb : IDisposable
    {
        protected readonly DbFactory db = new DbFactory("Data Source=:memory:");

        protected TestDb()
        {
            db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), null);
            db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")), null);
        }

        public void Dispose()
        {
            db.Dispose();
        }

        protected static DbObject P(params string[] pairs)
        {
            DbObject p = new DbObject();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                p.Add(pairs[i], pairs[i + 1]);
            }
            return p;
        }

        protected static DbPageTable Page(int index = 1, int size = 20)
        {
            return new DbPageTable { PageIndex = index, PageSize = size };
        }

        protected static string Col(DbArray rows, string key)
        {
            return string.Join(",", rows.ConvertAll(x => x.GetString(key)));
        }
    }
}
