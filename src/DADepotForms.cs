/*
 * Reads transfer documents and their item lines, checks incoming item lists, records scanned
 * quantities in u_tmtake, and builds a u_sell document from what was shipped but not scanned.
 * GetPageOutindent pages document headers and attaches each header's lines through
 * SelOutindentSub. The u_sell path runs in order: InsertcyTemptable fills a temp table and returns
 * its name, existsCy tests it for rows, insertOutsetStyle writes style rows, insertOutsetSub joins
 * those style rows to write lines, and updateOutsetSummanry totals the lines. insertOutsetSub
 * finds nothing to join unless insertOutsetStyle ran first for the same code.
 */
using System;
using System.Data;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;

namespace BRARINO.WmsIntf.DataAccess
{
    /// <summary>
    /// 单据（调出入库）
    /// </summary>
    public class DADepotForms
    {

        #region 调出入库

        /// <summary>
        /// 查询调出入库单据
        /// </summary>
        public DbPageTable GetPageOutindent(DbFactory db, DbPageTable pt, DbObject p)
        {
            // Only headers with sure=0 and states=0 are returned, and only when the receiving
            // depot C (joined through depot_id) has wms_depot_set=1. B is the sending depot,
            // joined through setdepot_id.
            string sql = @"
SELECT
      A.id,
      A.code ,
      CONVERT(VARCHAR(10), A.set_date, 120) AS set_date ,
      CONVERT(VARCHAR(19), A.[crdate], 120) AS crdate ,
      A.cr_name ,
      ISNULL(A.selltype, '') AS selltype ,
      ISNULL(A.salestype, '') AS salestype ,
      B.depotid AS set_depotid,
      B.s_name AS set_depot_name ,
	  C.depotid AS get_depotid,
      C.s_name AS get_depot_name ,
      isnull(a.znums,0) as znums,
      ISNULL(A.comment, '') AS set_comment
FROM  dbo.view_u_outindent A
      INNER JOIN dbo.view_b_depot B ON A.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON A.depot_id =c.id
WHERE a.sure=0 
AND a.states=0
AND ISNULL(c.wms_depot_set,0)=1 "; //没有确认 没有出库的

            // A filter clause is appended only when its key is present and non-empty. The object
            // passed to PageQuery below still carries all six values either way.
            if (p.ContainsKey("set_date_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_begin")))
                {
                    // Dates are compared as style-120 strings, so a bound must be a 10-character
                    // yyyy-mm-dd string for string order to match date order.
                    sql += " AND CONVERT(VARCHAR(10), A.set_date, 120)>=@set_date_begin ";
                }
            }

            if (p.ContainsKey("set_date_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_end")))
                {
                    sql += " AND CONVERT(VARCHAR(10), A.set_date, 120)<=@set_date_end ";
                }
            }

            if (p.ContainsKey("crdate_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_begin")))
                {
                    // crdate is compared with its time included. An end bound of only yyyy-mm-dd
                    // sorts before every timestamp on that day, so that day falls outside the
                    // range.
                    sql += " AND CONVERT(VARCHAR(19), A.crdate, 120)>=@crdate_begin ";
                }
            }

            if (p.ContainsKey("crdate_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_end")))
                {
                    sql += " AND CONVERT(VARCHAR(19), A.crdate, 120)<=@crdate_end ";
                }
            }

            if (p.ContainsKey("set_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_depotid")))
                {
                    sql += " AND B.depotid=@set_depotid ";
                }
            }

            if (p.ContainsKey("get_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("get_depotid")))
                {
                    sql += " AND c.depotid=@get_depotid ";
                }
            }

            pt.Sql = sql;
            pt.PrimaryKey = " crdate ";

            DbPageTable dpt = db.PageQuery(pt, new
            {
                set_date_begin = p.GetString("set_date_begin"),
                set_date_end = p.GetString("set_date_end"),
                crdate_begin = p.GetString("crdate_begin"),
                crdate_end = p.GetString("crdate_end"),
                set_depotid = p.GetString("set_depotid"),
                get_depotid = p.GetString("get_depotid")
            });

            // Lines are fetched with one query per returned header. "skus" is added only when a
            // header has lines, so a header without lines has no such key.
            if (dpt != null && dpt.Data != null)
            {
                if (dpt.Data.Count > 0)
                {
                    for (int i = 0; i < dpt.Data.Count; i++)
                    {
                        // The header's id is passed as the lines' code, so line rows are linked to
                        // their header by id.
                        DbArray skusdba = this.SelOutindentSub(db, dpt.Data[i]["id"].ToString());

                        if (skusdba != null && skusdba.Count > 0)
                        {
                            dpt.Data[i].Add("skus", skusdba);
                        }
                    }
                }
            }

            return dpt;
        }

        /// <summary>
        /// 查询调出入库单追码
        /// </summary>
        public DbArray SelOutindentSub(DbFactory db, string id)
        {
            // Returns external clothing, style, color and size codes per line, with a null
            // quantity read as 0.
            string sql = @"
SELECT
      B.clothingid ,
      B.styleid ,
      B.colorid ,
      B.sizeid ,
      isnull(A.nums,0) as nums
      --isnull(A.comment,'') AS sub_comment
FROM  dbo.view_u_outindentsub A
      INNER JOIN dbo.view_b_clothing B ON A.clothing_id = B.id
WHERE A.code = @id
";

            return db.Query(sql, new
            {
                id = id
            });
        }

        public DbObject getczid(DbBase db, string code)
        {
            string sql = @"SELECT * FROM dbo.u_outindent WHERE code=@code";
            return db.QueryItem(sql, new { code = code });
        }

        /// <summary>
        /// The cast requires db to be a DbFactory at run time; any other DbBase throws
        /// InvalidCastException.
        /// </summary>
        public DbArray getoutindentsub(DbBase db, string code)
        {
            string sql = @"SELECT *,b.clothingid FROM dbo.u_outindentsub a,dbo.b_clothing b 
                WHERE a.clothing_id=b.id and a.code=@code";
            return ((DbFactory)db).Query(sql, new { code = code });
        }


        /// <summary>
        /// str_sub is SQL text that must yield a clothingid column, and it is placed into the query
        /// as written. ROW_NUMBER keeps only the second and later occurrence of each code. Rows A,
        /// B, A give str_check "A", and A, A, A give "A,A". With no duplicates, #temp is empty and
        /// no row comes back.
        /// </summary>
        public DbObject CheckSubValid(DbBase db, string str_sub)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format(@"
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
FROM #temp",str_sub));

            return db.QueryItem(sb.ToString(), new
            {
            });
        }

        /// <summary>
        /// Collects codes from str_sub that match no b_clothing row, and returns them in the same
        /// comma-joined str_check shape. An unknown code listed twice appears twice.
        /// </summary>
        public DbObject CheckSubClothingValid(DbBase db, string str_sub)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format(@"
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

            return db.QueryItem(sb.ToString(), new
            {
            });
        }

        /// <summary>
        /// True when u_tmtake already holds a row for this document code and this external clothing
        /// code, resolved through b_clothing.
        /// </summary>
        public bool ExistsItem(DbBase db, string code, string clothingid)
        {
            string sql = "select top 1 1 from u_tmtake a,dbo.b_clothing b where a.clothing_id = b.id AND a.code=@code and b.clothingid=@clothingid";

            return ((DbFactory)db).ExistsSql(sql, new { code = code, clothingid = clothingid });
        }

        public DbObject getclothingid(DbBase db, string code)
        {
            // Maps an external clothingid to the internal b_clothing id, returned under the name
            // clothing_id.
            return db.QueryItem("select id as clothing_id from b_clothing where clothingid=@code", new
            {
                code = code
            });
        }

        public void edittmtake(DbBase db, DbObject obj, string code)
        {
            // Overwrites nums with quantity rather than adding to it. The row is matched by code
            // plus the internal clothing_id, such as getclothingid returns.
            db.Update("u_tmtake", new
            {
                nums = obj.GetInt32("quantity"),
                update_date = DateTime.Now,
                update_name = obj.GetString("user_name")
            }, new { 
                code = code ,
                clothing_id =obj.GetString("clothing_id")
            });


        }

        /// <summary>
        /// 插入一条单据追码
        /// </summary>
        public int inserttmtake(DbFactory db, object data)
        {
            // data must supply id, code, clothingid, nums, d_nums, update_date and update_name.
            // The SELECT draws from b_clothing, so an unknown clothingid inserts no row.
            string sql = @"
INSERT  INTO [dbo].[u_tmtake]
        ( [id] ,
          [code] ,
          [clothing_id] ,
          [nums],
          [d_nums],
          [update_date],
          [update_name]
        )
        SELECT TOP 1
            @id AS id,
            @code AS code,
            A.[id] AS clothing_id,
			@nums AS nums ,
			@d_nums AS d_nums ,
			@update_date AS update_date ,
			@update_name AS update_name 
    FROM
            [dbo].[b_clothing] A
            WHERE A.[clothingid]=@clothingid ";

            return db.Execute(sql, data);

        }

        /// <summary>
        /// 保存出库的备注
        /// </summary>
        public void SaveOutindentBill(DbFactory db, string tablename, string get_comment, string bill, string id)
        {

            // Writes bill and comment to whatever table the caller names, matching on id.
            db.Update(tablename, new { bill = bill,comment=get_comment }, new { id = id });
        }

        public DbObject getBill(DbBase db, string id)
        {
            return db.QueryItem("select * from u_outindent where id=@id", new { id = id });
        }

        /// <summary>
        /// 判断是否存在该单生成的促销单
        /// </summary>
        public bool existsOutindetnsetcy(DbBase db, string id)
        {
            // True when a u_sell row carries this document id in cybill_id.
            string sql = "select 1 from u_sell where cybill_id is not null and cybill_id=@id";
            return ((DbFactory)db).ExistsSql(sql, new { id = id });
        }

        /// <summary>
        /// 插入促销临时表
        /// </summary>
        public string InsertcyTemptable(DbBase db, string id)
        {
            SqlBuilderEntity sbb = new SqlBuilderEntity((DbFactory)db);
            // Combines shipped quantities with negated scanned d_nums for each clothing item and
            // keeps only nonzero balances. Shipped 10 and scanned 8 gives cynums 2, while 5 and 5
            // drops the item. The scanned rows carry 0 prices, so MAX keeps a shipped price
            // whenever it is above 0. @@temptable is the target, and its name comes back from
            // TableName.
            sbb.Sql.AppendLine(@"WITH sub AS
(
	SELECT clothing_id,nums,j_cost,j_price,x_price,s_price,discount
	FROM dbo.u_outindentsub WHERE code=@id
	UNION ALL
	SELECT clothing_id,-1*d_nums,0,0,0,0,0 FROM dbo.u_tmtake WHERE code=@id
	) 
SELECT clothing_id,SUM(nums) AS cynums,
	MAX(sub.j_cost) AS j_cost,
	MAX(sub.j_price) AS j_price,
	MAX(sub.x_price) AS x_price,
	MAX(sub.s_price) AS s_price,
	MAX(sub.discount) AS discount
INTO @@temptable
FROM sub
GROUP BY sub.clothing_id
HAVING SUM(nums)<>0;");
            sbb.Execute(new { id = id });
            return sbb.TableName;
        }

        /// <summary>
        /// 判断这个临时表是否存在
        /// </summary>
        public bool existsCy(DbBase db, string table)
        {
            // True when the temp table has at least one row. Zero balances were already dropped,
            // so false means shipped and scanned quantities match.
            string sql = "select top 1 1 from " + table;
            return ((DbFactory)db).ExistsSql(sql, null);
        }

        /// <summary>
        /// 插入调出入款单头
        /// </summary>
        public void insertOutsetStyle(DbBase db, string table, string id)
        {
            // Writes one u_sellstyle row per style with summed cynums, the highest prices and a
            // fixed boxid. The row's code is set to the source document id.
            string sql = string.Format(
@"INSERT INTO u_sellstyle(id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_newid(),@code,'L00001',b.style_id,SUM(a.cynums),MAX(a.j_cost),
	MAX(a.j_price),MAX(a.x_price),MAX(a.discount),MAX(a.s_price)
FROM {0} a,dbo.b_clothing b
WHERE a.clothing_id=b.id
GROUP BY b.style_id;", table);
            db.Execute(sql,new {
                 code=id
            });
        }

        /// <summary>
        /// 插入调出入款单单身
        /// </summary>
        public void insertOutsetSub(DbBase db, string table, string id)
        {
            // Each temp row becomes one line whose style_code is the u_sellstyle id for its style
            // and code. If style rows were inserted twice, every line would be duplicated.
            string sql = string.Format(
@"INSERT INTO u_sellsub(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_newid(),@code AS code,c.id,a.clothing_id,a.cynums,
	a.j_cost,a.j_price,a.x_price,a.discount,a.s_price
FROM {0} a,dbo.b_clothing b,u_sellstyle c
WHERE a.clothing_id=b.id AND b.style_id=c.style_id
	AND c.code=@code", table);
            db.Execute(sql,new {
                code=id
            });
        }

        /// <summary>
        /// 更新调出入款汇总
        /// </summary>
        public void updateOutsetSummanry(DbBase db, string id)
        {
           // An aggregate without GROUP BY always returns exactly one row, so Rows[0] exists. The
           // sums are DBNull when the document has no lines.
           System.Data.DataTable dt= this.GetSummany2(db, id);
           db.Update("u_sell", new
           {
                znums =dt.Rows[0]["znums"],
               spsums=dt.Rows[0]["spsums"],
               jcsums=dt.Rows[0]["jcsums"],
               xpsums=dt.Rows[0]["xpsums"],
               jpsums=dt.Rows[0]["jpsums"]
           }, new { 
                id=id
           });
        }

        public System.Data.DataTable GetSummany2(DbBase db,string code)
        {
            string sql = @"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_sellsub where code=@code";

            return db.QueryTable(sql, new
            {
                 code=code
            });
        }

        #endregion
    }
}
