/*
 * Reads summed stock per depot and clothing, and builds stock-count bills in SQL Server tables.
 * The stock queries total k_num and p_num from view_b_stock, either paged through PageQuery or as
 * one ordered list. The validation methods and the sub-row inserts take str_sub, SQL text placed
 * verbatim as a derived table that must yield clothingid (and nums for the inserts). A bill is
 * made by AddInventory (header), then AddInventoryStyleSub (one row per style), then
 * AddInventorySub (clothing lines joined to those style rows by code), so the style insert must
 * come first; DeleteInDepotSubByNumsInZero and UpdateInventorySummany then prune and total the
 * lines.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using System.Data;

namespace BRARINO.WmsIntf.DataAccess
{
    public class DAStock
    {
        #region 查询库存

        /// <summary>
        /// Each filter is added only when its key is present and non-empty, yet all three
        /// parameters are always bound; rows are grouped per depot and clothing code, and MAX only
        /// lets the per-clothing style, color and size columns appear beside that GROUP BY.
        /// </summary>
        public Cloud.Public.Entity.DbPageTable query(Cloud.Public.DbFactory db, Cloud.Public.Entity.DbPageTable pt, Cloud.Public.DbObject p)
        {
            #region 拼接主表sql语句
            // The constant "where 1=1" lets every optional filter be appended uniformly as " and
            // ...".
            string strsql = @"SELECT
                                    D.depotid,
                                    C.[clothingid] ,
                                    --MAX(c.[oldclothing]) AS oldclothingid,
                                    MAX(C.[styleid]) AS styleid ,
                                    MAX(c.[colorid]) AS colorid ,
                                    MAX(c.[sizeid]) AS  sizeid,
                                    ISNULL(SUM(a.k_num),0) as k_num,
                                    ISNULL(SUM(a.p_num),0) as p_num
                                from
                                    [dbo].[view_b_stock] a
                                    INNER JOIN [dbo].[B_clothing] c ON a.[clothing_id]=c.[id]
                                    INNER JOIN [dbo].[B_depot] d ON a.[depot_id]=d.[id]
                               where 1=1 
                                    --AND isnull(E.ec_next_set,0)=1 
                                    --AND ISNULL(d.[ec_next_set],0)=1 
                                    --AND ISNULL(d.[ec_vs_scale],0)>0
                            ";
            if (p.ContainsKey("depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("depotid")))
                {
                    strsql += " and D.depotid=@depotid ";
                }
            }
            if (p.ContainsKey("styleid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("styleid")))
                {
                    strsql += " and C.styleid=@styleid ";
                }
            }
            if (p.ContainsKey("clothingid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("clothingid")))
                {
                    strsql += " and C.clothingid=@clothingid ";
                }
            }
            // GROUP BY must be appended after all optional WHERE conditions, or the SQL would be
            // invalid.
            strsql += " GROUP BY D.depotid,C.[clothingid] ";
            #endregion

            #region 为数据表对象pagedata的相关属性赋值
            pt.Sql = strsql;

            // The grouping columns are the only pair that identifies each result row, so they are
            // set as the page key.
            pt.PrimaryKey = " depotid,clothingid ";
            #endregion



            return db.PageQuery(pt, new { depotid = p.GetValue("depotid"), styleid = p.GetValue("styleid"), clothingid = p.GetValue("clothingid") });
        }

        /// <summary>
        /// Same stock totals as query, but unpaged: every matching row comes back at once through
        /// db.Query.
        /// </summary>
        public DbArray DepotSkuStockByOne(Cloud.Public.DbFactory db, Cloud.Public.DbObject p)
        {
            #region 拼接主表sql语句
            string strsql = @"SELECT
                                    D.depotid,
                                    C.[clothingid] ,
                                    --MAX(c.[oldclothing]) AS oldclothingid,
                                    MAX(C.[styleid]) AS styleid ,
                                    MAX(c.[colorid]) AS colorid ,
                                    MAX(c.[sizeid]) AS  sizeid,
                                    ISNULL(SUM(a.k_num),0) as k_num,
                                    ISNULL(SUM(a.p_num),0) as p_num
                                from
                                    [dbo].[view_b_stock] a
                                    INNER JOIN [dbo].[B_clothing] c ON a.[clothing_id]=c.[id]
                                    INNER JOIN [dbo].[B_depot] d ON a.[depot_id]=d.[id]
                               where 1=1 
                            ";
            if (p.ContainsKey("depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("depotid")))
                {
                    strsql += " and D.depotid=@depotid ";
                }
            }
            if (p.ContainsKey("styleid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("styleid")))
                {
                    strsql += " and C.styleid=@styleid ";
                }
            }
            if (p.ContainsKey("clothingid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("clothingid")))
                {
                    strsql += " and C.clothingid=@clothingid ";
                }
            }
            // Without a paging wrapper, ORDER BY is written here to give a stable
            // depot-then-clothing order.
            strsql += " GROUP BY D.[depotid],C.[clothingid]  ORDER BY D.[depotid],C.clothingid ";
            #endregion

            return db.Query(strsql, new { depotid = p.GetValue("depotid"), styleid = p.GetValue("styleid"), clothingid = p.GetValue("clothingid") });
        }

        #endregion

        #region 验证档案
        //验证门店是否存在
        public Cloud.Public.DbObject CheckDepotExists(Cloud.Public.DbBase db, string depotid)
        {
            // Returns the view_b_depot row whose depotid matches, fetched with QueryItem.
            StringBuilder strsql = new StringBuilder();
            strsql.AppendLine(@"
SELECT * FROM view_b_depot AS a WHERE a.[depotid]=@depotid 
--and isnull(wms_depot_set,0)=1 
");
            return db.QueryItem(strsql.ToString(), new { depotid = depotid });
        }

        public bool ExistsInventoryBill(Cloud.Public.DbFactory db, Object data)
        {
            return db.ExistsSql("select top 1 1 from u_inventory where bill=@bill ", data);
        }

        //验证子项款式
        public Cloud.Public.DbObject CheckSubValid(Cloud.Public.DbBase db, string str_sub)
        {
            // Reports clothing codes that appear more than once in str_sub; the existing #temp is
            // dropped first so SELECT INTO can recreate it in the same session.
            StringBuilder strsql = new StringBuilder();
            // ROW_NUMBER restarts per clothingid, so only second and later copies have xuhao > 1;
            // input A, B, A, A leaves A twice in #temp and str_check "A,A". STUFF strips the
            // leading comma from the FOR XML PATH concatenation; with no duplicates #temp is empty
            // and no row is returned.
            strsql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT * 
INTO #temp
FROM (
	SELECT ROW_NUMBER() OVER(PARTITION BY a.clothingid ORDER BY a.clothingid) AS xuhao,* FROM (
        {0}
	) AS a
) AS b
WHERE xuhao > 1

SELECT TOP 1 STUFF((SELECT ',' + clothingid FROM #temp FOR XML PATH('')  ), 1, 1, '') AS str_check
FROM #temp", str_sub));
            return db.QueryItem(strsql.ToString(), new { });
        }

        /// <summary>
        /// The LEFT JOIN keeps input codes with no b_clothing match (b.id IS NULL); these are
        /// returned comma-joined the same way, repeated if the input repeats them, and no row comes
        /// back when all codes exist.
        /// </summary>
        public Cloud.Public.DbObject CheckSubClothingValid(Cloud.Public.DbBase db, string str_sub)
        {
            StringBuilder strsql = new StringBuilder();
            strsql.AppendLine(string.Format(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT a.clothingid
INTO #temp
FROM (
    {0}
) AS a
LEFT JOIN b_clothing b on a.clothingid = b.clothingid
WHERE b.id IS NULL

SELECT TOP 1 STUFF((SELECT ',' + clothingid FROM #temp FOR XML PATH('')  ), 1, 1, '') AS str_check
FROM #temp", str_sub));
            return db.QueryItem(strsql.ToString(), new { });
        }
        #endregion



        /// <summary>
        /// Writes the bill header into u_inventory from data through db.Insert; the style and line
        /// inserts refer to it by code.
        /// </summary>
        public void AddInventory(Cloud.Public.DbBase db, Object data)
        {
            db.Insert("u_inventory", data);
        }

        #region 插入款式
        /// <summary>
        /// Inserts one u_inventorystyle row per style found in str_sub, summing nums and taking
        /// prices from b_style; codes missing from b_clothing are dropped by the inner join.
        /// </summary>
        public void AddInventoryStyleSub(Cloud.Public.DbBase db, string str_sub, string new_id)
        {
            // boxid is 'L' plus the style's row number, zero-padded to four digits in style_id
            // order: the third style gets 'L0003', and RIGHT keeps the last four digits, so 10001
            // gives 'L0001'. Columns are filled by position, so s_price receives the second
            // MAX(c.x_price) and discount is fixed at 1.
            string strsql = @"
INSERT INTO dbo.u_inventorystyle(id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_id(),@new_id AS code,'L' + RIGHT('0000'+ CAST(CAST(ROW_NUMBER() OVER(ORDER BY b.style_id) AS INT) AS VARCHAR(10)),4) AS boxid,b.style_id,SUM(a.nums) AS nums,MAX(c.j_cost) AS j_cost,MAX(c.j_price) AS j_price,MAX(c.x_price) AS x_price,1 AS discount,MAX(c.x_price) AS x_price
FROM 
(
    {0}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.b_style c ON b.style_id = c.id
GROUP BY b.style_id";
            strsql = string.Format(strsql, str_sub);
            db.Execute(strsql, new { new_id = new_id });
        }
        #endregion

        #region 插入款式明细
        /// <summary>
        /// Adds one line per str_sub row, linking it to the style row of the same bill through
        /// style_id and copying that row's prices; if AddInventoryStyleSub has not run for new_id
        /// the inner join matches nothing and no lines are inserted.
        /// </summary>
        public void AddInventorySub(Cloud.Public.DbBase db, string str_sub, string new_id)
        {
            StringBuilder strsql = new StringBuilder();
            strsql.AppendLine(string.Format(@"INSERT INTO dbo.u_Inventorysub(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price,comment)
SELECT dbo.func_id(),@new_id,c.id,b.id,a.nums,c.j_cost,c.j_price,c.x_price,c.discount,c.s_price,c.comment
FROM 
(
   {0}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.u_inventorystyle c ON c.style_id = b.style_id
WHERE c.code=@new_id", str_sub));

            db.Execute(strsql.ToString(), new { new_id = new_id });
        }

        #endregion

        #region 更新库存盘点明细汇总

        /// <summary>
        /// Copies the bill's line totals onto the u_inventory row whose id is code; Rows[0] is safe
        /// because an aggregate without GROUP BY returns exactly one row, whose sums are NULL when
        /// the bill has no lines.
        /// </summary>
        public void UpdateInventorySummany(Cloud.Public.DbBase db, string code)
        {
            DataTable dt = GetInventorySummany(db, code);
            db.Update("u_inventory", new
            {
                znums = dt.Rows[0]["znums"],
                spsums = dt.Rows[0]["spsums"],
                jcsums = dt.Rows[0]["jcsums"],
                xpsums = dt.Rows[0]["xpsums"],
                jpsums = dt.Rows[0]["jpsums"]
            }, new { id = code });
        }

        public DataTable GetInventorySummany(Cloud.Public.DbBase db, string code)
        {
            StringBuilder strsql = new StringBuilder();
            // Each total multiplies nums by one price column: 2 units at s_price 50 plus 3 at 20
            // give znums 5 and spsums 160.
            strsql.AppendLine(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_inventorysub where code=@code");
            return db.QueryTable(strsql.ToString(), new { code = code });
        }

        #endregion

        #region  删除数量为0的盘点明细
        /// <summary>
        /// Lines with zero quantity are deleted first, so the second statement can then remove
        /// style rows of the bill that no longer have any line; reversing the order would leave
        /// those style rows behind.
        /// </summary>
        public void DeleteInDepotSubByNumsInZero(Cloud.Public.DbFactory db, string id)
        {
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_inventorysub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_inventorystyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_inventorysub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id });
        }
        #endregion
    }
}
