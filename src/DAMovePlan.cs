/*
 * Reads move plans and writes the move or msell documents built from them, all as SQL text run
 * through the db helper. GetPageMovePlan pages through confirmed plans that touch a depot with
 * wms_depot_set set and that no move or msell document points back to through cz_id yet, attaching
 * each plan's SKU lines from SelMovePlanSub. The other methods build a document from submitted SKU
 * rows: they check the rows for repeated or unknown clothing, insert the header, then the style
 * rows, then the sub rows, remove zero-quantity lines and recompute the header totals. Sub rows
 * find their style rows by joining on them, so the style rows must be inserted first.
 */
using System;
using System.Linq;
using System.Text;
using Cloud.Public;
using Cloud.Public.Entity;
using System.Data;


namespace BRARINO.WmsIntf.DataAccess
{
    public class DAMovePlan
    {
        /// <summary>
        /// Starts from a fixed query and adds one AND clause for each filter key in p that is
        /// present and non-empty. The parameter object always carries every value, so values for
        /// filters that were left out are simply not used by the SQL. A plan with no sub lines gets
        /// no skus key at all, not an empty one.
        /// </summary>
        public DbPageTable GetPageMovePlan(DbFactory db, DbPageTable pt, DbObject p)
        {
            // Lists a plan only when sure=1 and states=2, when its sending or receiving depot has
            // wms_depot_set=1, and when no view_u_move or view_u_msell row references it by cz_id.
            // The CASE returns NULL for any d_type other than 0 or 1.
            string strSql = @"
SELECT
      A.id,
      A.code ,
	  a.d_type,
	  (CASE a.d_type WHEN 0 THEN '同区调拨' WHEN 1 THEN '跨区调拨' END) AS d_type_desc,
      CONVERT(VARCHAR(10), A.set_date, 120) AS set_date ,
      CONVERT(VARCHAR(19), A.[crdate], 120) AS crdate ,
      A.cr_name ,
      ISNULL(A.selltype, '') AS selltype ,
      ISNULL(A.salestype, '') AS salestype ,
	  --ISNULL(a.getselltype,'') AS getselltype,
      B.depotid AS set_depotid,
      B.s_name AS set_depot_name ,
	  C.depotid AS get_depotid,
      C.s_name AS get_depot_name ,
      isnull(a.znums,0) as znums,
      ISNULL(A.comment, '') AS set_comment
FROM  dbo.view_u_moveplan A
      INNER JOIN dbo.view_b_depot B ON A.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON A.depot_id =c.id
WHERE a.sure=1 
AND a.states=2
AND (ISNULL(B.wms_depot_set,0)=1 OR ISNULL(c.wms_depot_set,0)=1)
AND NOT EXISTS (SELECT 1 FROM view_u_move um where A.id=um.cz_id)
AND NOT EXISTS (SELECT 1 FROM view_u_msell us where A.id=us.cz_id) 
--AND EXISTS (SELECT 1 FROM view_u_move um where A.id=um.cz_id and um.states =0 and um.chk_sure=0 and um.sure=0 )
--AND EXISTS (SELECT 1 FROM view_u_msell us where A.id=us.cz_id and us.states =0 and us.chk_sure=0 and us.sure=0) 

";
            if (p.ContainsKey("set_date_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_begin")))
                {
                    // Style 120 text sorts in the same order as the date it represents, so
                    // comparing strings acts as an inclusive date range, provided the parameter
                    // uses the same format.
                    strSql = strSql + " AND CONVERT(VARCHAR(10), A.set_date, 120)>=@set_date_begin ";
                }
            }
            if (p.ContainsKey("set_date_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_end")))
                {
                    strSql = strSql + " AND CONVERT(VARCHAR(10), A.set_date, 120)<=@set_date_end ";
                }
            }
            if (p.ContainsKey("crdate_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_begin")))
                {
                    // The column is compared as 19-character text. A bound given as a date alone
                    // is a prefix of every timestamp on that day. As crdate_begin it therefore
                    // includes that day, and as crdate_end it excludes the whole day.
                    strSql = strSql + " AND CONVERT(VARCHAR(19), A.crdate, 120)>=@crdate_begin ";
                }
            }
            if (p.ContainsKey("crdate_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_end")))
                {
                    strSql = strSql + " AND CONVERT(VARCHAR(19), A.crdate, 120)<=@crdate_end ";
                }
            }
            if (p.ContainsKey("set_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_depotid")))
                {
                    strSql = strSql + " AND B.depotid=@set_depotid ";
                }
            }
            if (p.ContainsKey("get_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("get_depotid")))
                {
                    strSql = strSql + " AND c.depotid=@get_depotid ";
                }
            }
            if (p.ContainsKey("d_type"))
            {
                if (!string.IsNullOrEmpty(p.GetString("d_type")))
                {
                    strSql = strSql + " AND a.d_type=@d_type ";
                }
            }

            pt.Sql = strSql;
            pt.PrimaryKey = " crdate ";
            var table = db.PageQuery(pt, new 
            {
                set_date_begin = p.GetString("set_date_begin"),
                set_date_end = p.GetString("set_date_end"),
                crdate_begin = p.GetString("crdate_begin"),
                crdate_end = p.GetString("crdate_end"),
                set_depotid=p.GetString("set_depotid"),
                get_depotid=p.GetString("get_depotid"),
                d_type = p.GetInt32("d_type")
            });

            if (table != null && table.Data != null)
            {
                if (table.Data.Count > 0)
                {
                    // Runs one extra query per row on the current page. The plan id is passed as
                    // the value that SelMovePlanSub matches against the code column of the sub
                    // view.
                    for (int i = 0; i < table.Data.Count;i++ )
                    {
                        var mv_sub = SelMovePlanSub(db, table.Data[i]["id"].ToString());

                        if (mv_sub != null && mv_sub.Count > 0)
                        {
                            table.Data[i].Add("skus", mv_sub);
                        }
                    }
                }
            }
            return table;
        }

        public DbArray SelMovePlanSub(DbFactory db, string id)
        {
            // Sub lines are linked to their plan through code, which holds the plan's id. Each
            // line is resolved to clothing, style, color and size ids through view_b_clothing, and
            // a NULL quantity becomes 0.
            string sql = @"
SELECT
      B.clothingid ,
      B.styleid ,
      B.colorid ,
      B.sizeid ,
      isnull(A.nums,0) as nums
      --isnull(A.comment,'') AS sub_comment
FROM  dbo.view_u_moveplansub A
      INNER JOIN dbo.view_b_clothing B ON A.clothing_id = B.id
WHERE A.code = @id
";
            return db.Query(sql, new { id = id });
        }


        /// <summary>
        /// Looks the plan up by code, not by id. On top of the list query's conditions it requires
        /// ov_sure to be 0 or NULL. The contact phone falls back to st_tel when st_phone is NULL.
        /// </summary>
        public DbObject getMovePlan(DbBase db, string code)
        {
            string sql = @"
SELECT
      a.* ,
      B.s_name AS set_depot_name ,
      B.st_province AS set_st_province ,
      B.st_lx_name AS set_st_lx_name ,
      ISNULL(B.st_phone, B.st_tel) AS set_st_phone ,
      B.st_add AS set_st_add ,
      c.s_name AS get_depot_name ,
      c.st_province AS get_st_province ,
      c.st_lx_name AS get_st_lx_name ,
      ISNULL(c.st_phone, c.st_tel) AS get_st_phone ,
      c.st_add AS get_st_add
FROM  dbo.view_u_moveplan a
      INNER JOIN dbo.view_b_depot B ON a.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON a.depot_id = c.id
WHERE a.sure=1 
AND a.states=2
AND ISNULL(A.ov_sure,0)=0
--AND ISNULL(c.wms_depot_set,0)=1  
AND code=@code ";
            return db.QueryItem(sql, new { code = code });
        }

        public DbObject getMoveOrMsell(DbBase db, string tablename,string cz_id)
        {
            // The view name is view_ followed by tablename, so u_move reads view_u_move. The inner
            // joins drop any document whose depots are missing from view_b_depot.
            string sql = @"
SELECT
      a.* 
FROM  view_"+tablename+" a"
+ @"
      INNER JOIN dbo.view_b_depot B ON a.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON a.depot_id = c.id
WHERE a.cz_id=@cz_id ";
            return db.QueryItem(sql, new { cz_id = cz_id });
        }


        public bool ExiststMove(DbFactory db, string tablename, object data)
        {
            // Returns true when a document for the plan is still unchecked, unconfirmed and at
            // state 0. The data object must supply a cz_id value.
            return db.ExistsSql("select top 1 1 from view_" + tablename + " a where cz_id=@cz_id and a.chk_user=0 and a.sure=0 and a.states=0 ", data);
        }

        /// <summary>
        /// str_sub is embedded as a derived table and must return a clothingid column. ROW_NUMBER
        /// keeps the second and later rows of each clothingid, and STUFF with FOR XML PATH joins
        /// them into one comma list with the leading comma removed. Example: rows A, B, A, A give
        /// str_check 'A,A'. When nothing repeats, #temp is empty and TOP 1 returns no row.
        /// </summary>
        public DbObject CheckSubValid(DbBase db, string str_sub)
        {
            StringBuilder sb = new StringBuilder();
            // Drops any leftover #temp first, so the batch can run again on the same connection.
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
FROM #temp"
, str_sub));
            return db.QueryItem(sb.ToString(),new {});
        }

        /// <summary>
        /// Returns the same shape as CheckSubValid, but lists the clothingid values in str_sub that
        /// have no matching b_clothing row. An id that is missing twice appears twice in the list.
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
FROM #temp"
, str_sub));
            return db.QueryItem(sb.ToString(), new { });
        }
        public void AddMoveOrMsell(DbBase db, string tablename, object data)
        {
            db.Insert(tablename, data);
        }

        /// <summary>
        /// Inserts one style row for each style_id under header code new_id. Its nums is the sum
        /// over that style's submitted rows, its prices come from b_style, discount is 1, and
        /// s_price is filled from x_price. boxid is 'L' plus the row number padded to four digits,
        /// so the third style gets L0003. Rows whose clothingid is not in b_clothing are dropped by
        /// the inner join.
        /// </summary>
        public void AdddMoveOrMsellStyleSub(DbBase db, string tablename, string str_sub, string new_id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(
@"
INSERT INTO dbo."+tablename+@"style (id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_id(),@new_id AS code,'L' + RIGHT('0000'+ CAST(CAST(ROW_NUMBER() OVER(ORDER BY b.style_id) AS INT) AS VARCHAR(10)),4) AS boxid,b.style_id,SUM(a.nums) AS nums,MAX(c.j_cost) AS j_cost,MAX(c.j_price) AS j_price,MAX(c.x_price) AS x_price,1 AS discount,MAX(c.x_price) AS x_price
FROM 
(
    {0}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.b_style c ON b.style_id = c.id
GROUP BY b.style_id", str_sub));
            db.Execute(sb.ToString(), new { new_id = new_id });
        }

        /// <summary>
        /// Each submitted row finds its style row through style_id under the same new_id. It copies
        /// that row's prices and stores its id as style_code. Repeated clothingid rows each become
        /// a separate line.
        /// </summary>
        public void AdddMoveOrMsellSub(DbBase db, string tablename, string str_sub, string new_id)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(
@"INSERT INTO dbo."+tablename+@"sub (id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price,comment)
SELECT dbo.func_id(),@new_id,c.id,b.id,a.nums,c.j_cost,c.j_price,c.x_price,c.discount,c.s_price,c.comment
FROM 
(
   {0}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo."+tablename+@"style c ON c.style_id = b.style_id
WHERE c.code=@new_id", str_sub));
            db.Execute(sb.ToString(), new { new_id = new_id });
        }

        /// <summary>
        /// The summary query has no GROUP BY, so it always returns exactly one row, and every sum
        /// is NULL when there are no sub rows. The header is matched on id equal to code, which is
        /// the value the sub rows store as their code.
        /// </summary>
        public void UpdateMoveOrMsellSummany(DbBase db, string tablename, string code)
        {
            DataTable data = GetMoveOrMsellSummany(db, tablename, code);
            db.Update(tablename, new
            {
                znums = data.Rows[0]["znums"],
                spsums = data.Rows[0]["spsums"],
                jcsums = data.Rows[0]["jcsums"],
                xpsums = data.Rows[0]["xpsums"],
                jpsums = data.Rows[0]["jpsums"],
            }, new { id = code });
        }

        public DataTable GetMoveOrMsellSummany(DbBase db, string tablename, string code)
        {
            // Totals are weighted by quantity. Lines of 3 at s_price 10 and 2 at s_price 5 give
            // znums 5 and spsums 40.
            return db.QueryTable("select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,\r\n"
                + "sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from "+tablename+"sub where code=@code", new { code = code });
        }

        public void DeleteMoveOrMsellSubByNumsInZero(DbFactory db, string tablename, string id)
        {
            // The order matters. Zero-quantity sub lines are deleted first, so that style rows of
            // this code left with no sub lines can then be removed.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM " + tablename + @"sub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo." + tablename + @"style a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM " + tablename + @"sub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id });
        }

        public void delLogistics(DbFactory db, string code)
        {
            // Deletes every u_logistics row with this code.
            db.Delete("u_logistics", new { code = code });
        }
        public DbObject GetLogistics(DbFactory db, string id)
        {
            // Matches the argument against code, not id.
            return db.QueryItem("select * from u_logistics where code = @id", new { id = id });
        }

        public void AddLogisticeItem(DbFactory db, object data)
        {
            db.Insert("u_logistics", data);
        }

        public DbObject getItem(DbFactory db, string id)
        {
            string sql = "select * from u_move where id = @id";
            return db.QueryItem(sql, new { id = id });
        }

        public int getSubCount(DbFactory db, string id)
        {
            // Counts the u_movesub lines whose code equals the move id.
            return db.QueryItem("select count(*) as c_count from u_movesub where code = @id",new{id = id}).GetInt32("c_count");
        }


        public bool checkInventory(DbFactory db, string depot_id, DateTime date)
        {
            // Finds the latest set_date among checked (chk_sure > 0) inventory documents of d_type
            // 0 or 1 for the depot. When there are none, the ISNULL fallback date is used. MAX
            // always yields one row.
            var item = db.QueryItem(@"select CAST(ISNULL(max(set_date),'1900-01-01') AS DATE) as date from 
view_u_inventory 
where chk_sure > 0 and depot_id = @depot_id and d_type in(0,1)
", new { depot_id = depot_id });

            if (item.IsEmpty())
            {
                return false;
            }

            // Compares dates only. The result is true when the given day is on or before the
            // depot's latest inventory day.
            return item.GetDateTime("date").Date >= date.Date;
        }

        public DateTime GetdepotLockdate(DbFactory db, string depot_id)
        {
            // Returns the day after zmlockdate, which is the first day not covered by the lock. A
            // NULL lock date gives the day after the fallback date.
            DbObject Dbo = db.QueryItem(@"SELECT dateadd(dd,1,ISNULL(zmlockdate,'1900-01-01')) AS lockdate 
FROM dbo.b_depot
WHERE id = @depot_id", new { depot_id });


            return Dbo.GetDateTime("lockdate").Date;
        }

        public void DeleteMoveSubByNumsInZero(DbFactory db, string id)
        {
            // Performs the same two-step cleanup as DeleteMoveOrMsellSubByNumsInZero, fixed to the
            // u_movesub and u_movestyle tables.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_movesub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_movestyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_movesub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id });
        }

        public void DeleteMSellSubByNumsInZero(DbFactory db, string id)
        {
            // Performs the same two-step cleanup, fixed to the u_msellsub and u_msellstyle tables.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_msellsub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_msellstyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_msellsub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id });
        }
        public void chkSure(DbFactory db, string tablename, object data, string id)
        {
            // Writes every column carried by data to the row with this id in tablename.
            db.Update(tablename, data, new { id = id });
        }

        public bool checkMovePlan(DbFactory db, string cz_id)
        {
            // Returns true when a u_moveplan row has id equal to cz_id.
            return db.ExistsSql(@"select id from u_moveplan a where a.id = @cz_id", new {cz_id = cz_id});
        }
    }
}
