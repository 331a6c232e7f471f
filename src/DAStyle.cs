/*
 * Paged queries over master data (styles, clothing SKUs, colors and sizes) that return only rows
 * whose states is 1. Each method starts from fixed SQL, appends optional filters from the
 * DbObject, sets pt.Sql and pt.PrimaryKey, and passes pt to db.PageQuery with the bound
 * parameters. Incremental reads use tsp, comparing updatetime cast to BIGINT against the caller's
 * value.
 */
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace BRARINO.WmsIntf.DataAccess
{
    #region DAStyle
    /// <summary>
    /// 款式资料处理类
    /// </summary>
    public class DAStyle
    {
        /// <summary>
        /// 款式资料信息
        /// </summary>
        /// <param name="db">数据库操作工具类</param>
        /// <param name="p">查询条件</param>
        /// <returns></returns>
        public DbPageTable  SelStyList(DbFactory db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.DbObject p)
        {
            // The inner join to b_looksub drops styles whose brand_id has no match; the trailing
            // -- line ends with a newline, so appended filters are not swallowed by that comment.
            string strsql = @"
SELECT 
    a.styleid ,
    a.s_name ,
    ISNULL(a.helpid, '') AS helpid ,
    b.lookid AS brand_code ,
    ISNULL(b.name, '') AS brand_name ,
    ISNULL(a.st_year, '') AS st_year ,
    ISNULL(a.st_month, '') AS st_month ,
    ISNULL(a.j_price, 0) AS j_price ,
    ISNULL(a.x_price, 0) AS x_price ,
    ISNULL(a.j_cost, 0) AS j_cost ,
    CONVERT(VARCHAR(50), a.[cr_date], 120) AS crdate ,
    --convert(int, isnull(a.[states], 0)) as freeze,
    CAST([a].[updatetime] AS BIGINT) AS tsp
FROM  [dbo].[view_b_style] a
      INNER JOIN b_looksub b ON a.brand_id = b.id
WHERE 
ISNULL(a.[states], 0) = 1 
--AND ISNULL(a.[st_ec2], 0) = 1; 
";
            // tsp stays 0 unless supplied; when given as 0 the CASE yields 0 >= 0 and every row
            // passes, while 1500 keeps only rows whose updatetime as BIGINT is at least 1500.
            long tsp = 0;
            if (p.ContainsKey("tsp"))
            {
                if (!string.IsNullOrEmpty(p.GetString("tsp")))
                {
                    tsp = p.GetInt64("tsp");
                    strsql += " and (case when @tsp>0 then CAST([A].[updatetime] AS BIGINT) else 0 end)>=@tsp ";
                }
            }
            if (p.ContainsKey("styleid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("styleid")))
                {
                    strsql += " and a.styleid=@styleid ";
                }
            }
            pt.Sql = strsql;

            pt.PrimaryKey = " styleid ";

            // styleid is bound even when its filter was not added, which leaves the query
            // unaffected.
            return db.PageQuery(pt, new { tsp = tsp ,styleid=p.GetString("styleid")});
        }

        /// <summary>
        /// 获取条码信息
        /// </summary>
        /// <param name="db">数据库操作工具类</param>
        /// <param name="p">查询条件</param>
        /// <returns></returns>
        public DbPageTable SelSkuList(DbFactory db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.DbObject p)
        {
            // One row per clothing of an active style; size and color are LEFT JOINed so a missing
            // name gives NULL instead of dropping the SKU, and tsp here comes from the clothing's
            // own updatetime.
            string strsql = @"
SELECT
      a.styleid ,
      a.s_name ,
      ISNULL(a.helpid, '') AS helpid ,
      b.lookid AS brand_code ,
      ISNULL(b.name, '') AS brand_name ,
      ISNULL(a.st_year, '') AS st_year ,
      ISNULL(a.st_month, '') AS st_month ,
      C.clothingid ,
      C.colorid ,
      bc.colorname ,
      C.sizeid ,
      bs.sizename ,
      ISNULL(a.j_price,0) AS j_price,
	  ISNULL(a.x_price,0) AS x_price,
      CAST(C.[updatetime] AS BIGINT) AS tsp,
      CONVERT(VARCHAR(19),isnull(A.update_date,a.cr_date),120) AS update_date
FROM  [dbo].[view_b_style] a
      INNER JOIN b_looksub b ON a.brand_id = b.id
      INNER JOIN view_b_clothing C ON a.id = C.style_id
      LEFT JOIN dbo.b_size bs ON C.size_id = bs.id
      LEFT JOIN dbo.b_color bc ON C.color_id = bc.id
WHERE ISNULL(a.[states], 0) = 1 
";

            long tsp = 0;
            if (p.ContainsKey("update_date_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("update_date_begin")))
                {
                    // The date filters compare text in style-120 layout, falling back to cr_date
                    // when update_date is NULL; the comparison is by string, so a bound only
                    // orders correctly when written in that same layout.
                    strsql += " AND CONVERT(VARCHAR(19),isnull(A.update_date,a.cr_date),120)>=@update_date_begin ";
                }
            }
            if (p.ContainsKey("update_date_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("update_date_end")))
                {
                    strsql += " AND CONVERT(VARCHAR(19),isnull(A.update_date,a.cr_date),120)<=@update_date_end ";
                }
            }
            if (p.ContainsKey("styleid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("styleid")))
                {
                    strsql += " and a.styleid=@styleid ";
                }
            }
            pt.Sql = strsql;

            // clothingid is the page key because each row is a single clothing entry.
            pt.PrimaryKey = " clothingid ";

            return db.PageQuery(pt, new { tsp = tsp, styleid = p.GetString("styleid"), update_date_begin = p.GetString("update_date_begin"), update_date_end = p.GetString("update_date_end") });
        }

         /// <summary>
        /// 颜色基础资料信息
        /// </summary>
        /// <param name="db">数据库操作工具类</param>
        /// <param name="p">查询条件</param>
        public DbPageTable ColorInfoByPage(DbFactory db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.DbObject p)
        {
            // Colors use the same tsp rule as styles: the filter is appended only when tsp is
            // given, and rows must then have updatetime as BIGINT at least tsp.
            string strsql =@"SELECT
                                colorid ,
                                colorname ,
                                [states],
                                CAST([A].[updatetime] AS BIGINT) AS tsp
                            FROM
                                [dbo].[b_color] a
                            WHERE
                                ISNULL(a.[states], 0) = 1 ";
            if (p.ContainsKey("tsp"))
            {
                if (!string.IsNullOrEmpty(p.GetString("tsp")))
                {
                    strsql += " and (case when @tsp>0 then CAST([A].[updatetime] AS BIGINT) else 0 end)>=@tsp ";
                }
            }
            pt.Sql = strsql;
            pt.PrimaryKey = " colorid ";
            // tsp is read as Int64 for the binding whether or not the filter text was added.
            return db.PageQuery(pt, new { tsp = p.GetInt64("tsp") });
        }

           /// <summary>
        /// 尺码基础资料信息
        /// </summary>
        /// <param name="db">数据库操作工具类</param>
        /// <param name="p">查询条件</param>
        public DbPageTable SizeInfoByPage(DbFactory db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.DbObject p)
        {
            // Mirrors ColorInfoByPage over b_size, with sizeid as the page key.
            string strsql = @"SELECT
                                sizeid ,
                                sizename ,
                                [states],
                                CAST([A].[updatetime] AS BIGINT) AS tsp
                            FROM
                                [dbo].[b_size] a
                            WHERE
                                ISNULL(a.[states], 0) = 1 ";
            if (p.ContainsKey("tsp"))
            {
                if (!string.IsNullOrEmpty(p.GetString("tsp")))
                {
                    strsql += " and (case when @tsp>0 then CAST([A].[updatetime] AS BIGINT) else 0 end)>=@tsp ";
                }
            }
            pt.Sql = strsql;
            pt.PrimaryKey = " sizeid ";
            return db.PageQuery(pt, new { tsp = p.GetInt64("tsp") });
        }
    }
    #endregion
}
