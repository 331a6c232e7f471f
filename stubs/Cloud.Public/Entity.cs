// Stand-in for the missing framework Cloud.Public: the paged table and the temporary-table SQL builder.
using System;
using System.Text;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// 分页数据：Sql 按 PrimaryKey 排序，取第 PageIndex 页（每页 PageSize 行）到 Data，总行数在 RecordCount
    /// </summary>
    public class DbPageTable
    {
        public string Sql { get; set; }
        public string PrimaryKey { get; set; }
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
        public int RecordCount { get; set; }
        public DbArray Data { get; set; }
    }

    /// <summary>
    /// 临时表 SQL：SQL 中的 @@temptable 换成新的临时表名 TableName，同一 DbFactory 之后可读该表
    /// </summary>
    public class SqlBuilderEntity
    {
        private readonly DbFactory db;

        public SqlBuilderEntity(DbFactory db)
        {
            this.db = db;
        }

        public StringBuilder Sql { get; } = new StringBuilder();

        public string TableName { get; } = "#t" + Guid.NewGuid().ToString("N");

        public int Execute(object param)
        {
            return db.Execute(Sql.ToString().Replace("@@temptable", TableName), param);
        }
    }
}
