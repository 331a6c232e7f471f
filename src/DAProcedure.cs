/*
 * Reads and writes the inbound and outbound plan and bill tables that the WMS interface exchanges.
 * It lists confirmed plans whose depot has wms_depot_set = 1 and that no bill references yet, and
 * puts each plan's item lines under "skus". It checks incoming data: depot, supplier, plan code,
 * bill number, and item lines that are duplicated or unknown. It then builds a bill from item
 * lines given as str_sub, SQL text for a derived table with clothingid and nums columns that is
 * spliced into each statement. The style rows must be inserted before the item rows, because item
 * rows find their style row by bill code. Totals are recomputed from the item rows after
 * zero-quantity rows are removed.
 */
using System.Data;
using System.Text;
using System.Linq;
using Cloud.Public;
using System.Data.SqlClient;
using Cloud.Public.Entity;

namespace BRARINO.WmsIntf.DataAccess {
    /// <summary>
    /// 存储过程
    /// </summary>
    public class DAProcedure {

        #region 入库计划单
        /// <summary>
        /// 查询入库计划单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable GetPageIndepotplan(DbFactory db, DbPageTable pt, DbObject p) {
            // Base filter: only confirmed plans (sure = 1) in WMS-enabled depots, and NOT EXISTS
            // drops any plan whose id already appears as cz_id on an inbound bill, so an imported
            // plan stops being listed. Dates are formatted with style 120, so every filter below
            // is a string comparison in 'yyyy-mm-dd' or 'yyyy-mm-dd hh:mi:ss' form.
            string sqltxt = @"
SELECT
      A.id,
      A.code ,
      CONVERT(VARCHAR(10), A.set_date, 120) AS set_date ,
      CONVERT(VARCHAR(19), A.[crdate], 120) AS crdate ,
      A.cr_name ,
      ISNULL(A.selltype, '') AS selltype ,
      ISNULL(A.salestype, '') AS salestype ,
      B.depotid ,
      B.s_name AS depot_name ,
      C.supplierid ,
      C.s_name AS supplier_name ,
      isnull(a.znums,0) as znums,
      ISNULL(A.comment, '') AS comment
FROM  dbo.view_u_indepotplan A
      INNER JOIN dbo.view_b_depot B ON A.depot_id = B.id
      INNER JOIN dbo.view_b_supplier C ON A.supplier_id = C.id
WHERE A.sure = 1 
AND ISNULL(B.wms_depot_set,0)=1 
AND NOT EXISTS (SELECT 1 FROM view_u_indepot ui where A.id=ui.cz_id) ";
            #region
            // A filter is appended only when its key is present and its value is non-empty; a key
            // that is present but empty adds no condition.
            if (p.ContainsKey("set_date_begin")) {
                if (!string.IsNullOrEmpty(p.GetString("set_date_begin"))) {
                    sqltxt += " AND CONVERT(VARCHAR(10), A.set_date, 120)>=@set_date_begin ";
                }
            }
            if (p.ContainsKey("set_date_end")) {
                if (!string.IsNullOrEmpty(p.GetString("set_date_end"))) {
                    sqltxt += " AND CONVERT(VARCHAR(10), A.set_date, 120)<=@set_date_end ";
                }
            }
            if (p.ContainsKey("crdate_begin")) {
                if (!string.IsNullOrEmpty(p.GetString("crdate_begin"))) {
                    // crdate is compared as a 19-character string, so an end value of date only
                    // ('yyyy-mm-dd') sorts before every time on that day and leaves that day out,
                    // while a begin value of date only includes the whole day.
                    sqltxt += " AND CONVERT(VARCHAR(19), A.crdate, 120)>=@crdate_begin ";
                }
            }
            if (p.ContainsKey("crdate_end")) {
                if (!string.IsNullOrEmpty(p.GetString("crdate_end"))) {
                    sqltxt += " AND CONVERT(VARCHAR(19), A.crdate, 120)<=@crdate_end ";
                }
            }
            if (p.ContainsKey("depotid")) {
                if (!string.IsNullOrEmpty(p.GetString("depotid"))) {
                    sqltxt += " AND B.depotid=@depotid ";
                }
            }
            if (p.ContainsKey("supplierid")) {
                if (!string.IsNullOrEmpty(p.GetString("supplierid"))) {
                    sqltxt += " AND C.supplierid=@supplierid ";
                }
            }
            #endregion

            pt.Sql = sqltxt;
            pt.PrimaryKey = " crdate ";
            // All six parameters are always sent, even when their condition was not appended, so
            // the SQL can reference any subset of them.
            DbPageTable list = db.PageQuery(pt, new {
                set_date_begin=p.GetString("set_date_begin"),
                set_date_end= p.GetString("set_date_end"),
                crdate_begin= p.GetString("crdate_begin"),
                crdate_end= p.GetString("crdate_end"),
                depotid= p.GetString("depotid"),
                supplierid= p.GetString("supplierid")
            });
            #region 搜索款色码明细
            //搜索款色码明细
            if (list!=null&& list.Data!=null) {
                if (list.Data.Count> 0) {
                    for (int i = 0; i < list.Data .Count ; i++) {
                        // One extra query per row on the current page: a page of 20 plans runs 21
                        // queries. The header id is passed, and SelIndepotplanSub matches it
                        // against the detail rows' code column.
                        DbArray array= SelIndepotplanSub(db, list.Data[i]["id"].ToString() );
                        //如果有明细则添加到json里面
                        if (array!=null && array.Count >0) {
                            // "skus" is added only when lines exist, so a plan with no matching
                            // lines has no "skus" key at all rather than an empty array.
                            list.Data[i].Add("skus", array);
                        }
                    }
                }
            }
            #endregion
            return list;
        }

        #region 获得入库计划细单
        /// <summary>
        /// 获得入库计划细单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray SelIndepotplanSub(DbFactory db, string id) {
            // The inner join to view_b_clothing drops any line whose clothing_id has no clothing
            // row, and a NULL nums comes back as 0.
            string sqltxt = @"
SELECT
      B.clothingid ,
      B.styleid ,
      B.colorid ,
      B.sizeid ,
      isnull(A.nums,0) as nums
      --isnull(A.comment,'') AS sub_comment
FROM  dbo.view_u_indepotplansub A
      INNER JOIN dbo.view_b_clothing B ON A.clothing_id = B.id
WHERE A.code = @id
";
            return db.Query(sqltxt, new { id= id });
        }
        #endregion

        #endregion

        #region 出库计划单
        /// <summary>
        /// 查询出库计划单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable GetPageOutdepotplan(DbFactory db, DbPageTable pt, DbObject p) {
            // Same as the inbound listing, but against the outbound plan views; NOT EXISTS
            // excludes plans already referenced by an outbound bill's cz_id.
            string sqltxt = @"
SELECT
      A.id,
      A.code ,
      CONVERT(VARCHAR(10), A.set_date, 120) AS set_date ,
      CONVERT(VARCHAR(19), A.[crdate], 120) AS crdate ,
      A.cr_name ,
      ISNULL(A.selltype, '') AS selltype ,
      ISNULL(A.salestype, '') AS salestype ,
      B.depotid ,
      B.s_name AS depot_name ,
      C.supplierid ,
      C.s_name AS supplier_name ,
      isnull(a.znums,0) as znums,
      ISNULL(A.comment, '') AS comment
FROM  dbo.view_u_outdepotplan A
      INNER JOIN dbo.view_b_depot B ON A.depot_id = B.id
      INNER JOIN dbo.view_b_supplier C ON A.supplier_id = C.id
WHERE A.sure = 1 
AND ISNULL(B.wms_depot_set,0)=1
AND NOT EXISTS (SELECT 1 FROM view_u_outdepot uo where A.id=uo.cz_id) ";
            #region
            // Filters follow the same present-and-non-empty rule and string-format comparisons as
            // the inbound listing.
            if (p.ContainsKey("set_date_begin")) {
                if (!string.IsNullOrEmpty(p.GetString("set_date_begin"))) {
                    sqltxt += " AND CONVERT(VARCHAR(10), A.set_date, 120)>=@set_date_begin ";
                }
            }
            if (p.ContainsKey("set_date_end")) {
                if (!string.IsNullOrEmpty(p.GetString("set_date_end"))) {
                    sqltxt += " AND CONVERT(VARCHAR(10), A.set_date, 120)<=@set_date_end ";
                }
            }
            if (p.ContainsKey("crdate_begin")) {
                if (!string.IsNullOrEmpty(p.GetString("crdate_begin"))) {
                    sqltxt += " AND CONVERT(VARCHAR(19), A.crdate, 120)>=@crdate_begin ";
                }
            }
            if (p.ContainsKey("crdate_end")) {
                if (!string.IsNullOrEmpty(p.GetString("crdate_end"))) {
                    sqltxt += " AND CONVERT(VARCHAR(19), A.crdate, 120)<=@crdate_end ";
                }
            }
            if (p.ContainsKey("depotid")) {
                if (!string.IsNullOrEmpty(p.GetString("depotid"))) {
                    sqltxt += " AND B.depotid=@depotid ";
                }
            }
            if (p.ContainsKey("supplierid")) {
                if (!string.IsNullOrEmpty(p.GetString("supplierid"))) {
                    sqltxt += " AND C.supplierid=@supplierid ";
                }
            }
            #endregion
            pt.Sql = sqltxt;
            pt.PrimaryKey = " crdate ";
            // Every parameter is sent whether or not its condition was appended.
            DbPageTable list = db.PageQuery(pt, new {
                set_date_begin = p.GetString("set_date_begin"),
                set_date_end = p.GetString("set_date_end"),
                crdate_begin = p.GetString("crdate_begin"),
                crdate_end = p.GetString("crdate_end"),
                depotid = p.GetString("depotid"),
                supplierid = p.GetString("supplierid")
            });
            #region 搜索款色码明细
            //搜索款色码明细
            if (list != null && list.Data != null) {
                if (list.Data.Count > 0) {
                    for (int i = 0; i < list.Data.Count; i++) {
                        // Runs one detail query per plan on the page, keyed by the plan id, which
                        // is matched against the detail rows' code.
                        DbArray array = SelOutdepotplanSub(db, list.Data[i]["id"].ToString());
                        //如果有明细则添加到json里面
                        if (array != null && array.Count > 0) {
                            // A plan with no lines gets no "skus" key.
                            list.Data[i].Add("skus", array);
                        }
                    }
                }
            }
            #endregion
            return list;
        }

        #region 获得出库计划细单
        /// <summary>
        /// 获得出库计划细单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray SelOutdepotplanSub(DbFactory db, string id) {
            // Outbound counterpart of SelIndepotplanSub; lines without a matching clothing row are
            // dropped by the inner join.
            string sqltxt = @"
SELECT
      B.clothingid ,
      B.styleid ,
      B.colorid ,
      B.sizeid ,
      isnull(A.nums,0) as nums
      --isnull(A.comment,'') AS sub_comment
FROM  dbo.view_u_outdepotplansub A
      INNER JOIN dbo.view_b_clothing B ON A.clothing_id = B.id
WHERE A.code = @id
";
            return db.Query(sqltxt, new { id = id });
        }
        #endregion
        #endregion

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="data"></param>
        /// <param name="id"></param>
        public void chkSure(DbFactory db, string tablename, object data, string id) {
            // The properties of data become the columns set, and the row is picked by the id
            // column alone, in whichever table tablename names.
            db.Update(tablename, data, new { id = id});
        }

        #region 检查仓库是否存在
        /// <summary>
        /// 检查仓库是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depotid"></param>
        /// <returns></returns>
        public DbObject CheckDepotExists(DbBase db, string depotid) {
            StringBuilder sql = new StringBuilder();
            // A depot that exists but does not have wms_depot_set = 1 returns no row, the same as
            // an unknown depotid.
            sql.AppendLine("SELECT * FROM view_b_depot AS a WHERE a.[depotid]=@depotid and isnull(wms_depot_set,0)=1 ");
            return db.QueryItem(sql.ToString(),new { depotid = depotid });
        }
        #endregion

        #region 检查入库计划单号是否存在
        /// <summary>
        /// 检查入库计划单号在WMS里面否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cz_code"></param>
        /// <returns></returns>
        public DbObject CheckInDepotPlanByCodeExists(DbBase db, string cz_code) {
            StringBuilder sqltxt = new StringBuilder();
            // Uses the same confirmed-plan and WMS-depot filters as the listing but has no NOT
            // EXISTS check, so a plan that was already billed is still found here.
            sqltxt.AppendLine(@"
SELECT
      A.id ,
      A.code ,
      isnull(a.znums,0) as znums,
      A.supplier_id
FROM  dbo.view_u_indepotplan A
      INNER JOIN dbo.view_b_depot B ON A.depot_id = B.id
      INNER JOIN dbo.view_b_supplier C ON A.supplier_id = C.id
WHERE A.sure = 1 AND ISNULL(B.wms_depot_set, 0) = 1 and a.code=@cz_code
 ");
            return db.QueryItem(sqltxt.ToString(), new { cz_code = cz_code });
        }
        #endregion

        #region 入库单号是否已经导入系统
        /// <summary>
        /// 入库单号是否已经导入系统
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool ExistsInDepotBill(DbFactory db, object data) {
            // data must carry a bill property that binds to @bill; the check covers inbound bills
            // only.
            return db.ExistsSql("select top 1 1 from u_indepot where bill=@bill ", data);
        }
        #endregion

        #region 检查表身款色码是否都合理
        /// <summary>
        /// 检查表身款色码是否都合理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="str_sub"></param>
        /// <returns></returns>
        public DbObject CheckSubValid(DbBase db, string str_sub) {
            StringBuilder sql = new StringBuilder();
            // #temp is dropped first so that a second call on the same connection does not fail on
            // an existing table. ROW_NUMBER numbers the rows within each clothingid and keeps
            // those numbered above 1, so a clothingid sent three times is kept twice and a unique
            // one is not kept.
            sql.AppendLine($@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT * 
INTO #temp
FROM (
	SELECT ROW_NUMBER() OVER(PARTITION BY a.clothingid ORDER BY a.clothingid) AS xuhao,* FROM (
        {str_sub}
	) AS a
) AS b
WHERE xuhao > 1

SELECT TOP 1 STUFF((SELECT ',' + clothingid FROM #temp FOR XML PATH('')  ), 1, 1, '') AS str_check
FROM #temp");

            // FOR XML PATH joins the kept ids as ",A,A,B" and STUFF removes the first comma,
            // giving "A,A,B". When #temp is empty, TOP 1 FROM #temp returns no row, which is how
            // "no duplicates" shows up.
            return db.QueryItem(sql.ToString(), new { });
        }
        #endregion

        #region 检查表身款色码是否合法 款色码对照表中不存在的clothingid 如果存在则为空 否则存在不合法的clothingid 
        /// <summary>
        /// 检查表身款色码是否合法 款色码对照表中不存在的clothingid 如果存在则为空 否则存在不合法的clothingid 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="str_sub"></param>
        /// <returns></returns>
        public DbObject CheckSubClothingValid(DbBase db, string str_sub) {
            StringBuilder sql = new StringBuilder();
            // The LEFT JOIN with b.id IS NULL keeps only the clothingid values that have no row in
            // b_clothing. Because this checks the table and not the view the listings use, it
            // matches the joins that AddIndepotStyleSub and AddIndepotSub rely on.
            sql.AppendLine($@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp
SELECT a.clothingid
INTO #temp
FROM (
    {str_sub}
) AS a
LEFT JOIN b_clothing b on a.clothingid = b.clothingid
WHERE b.id IS NULL

SELECT TOP 1 STUFF((SELECT ',' + clothingid FROM #temp FOR XML PATH('')  ), 1, 1, '') AS str_check
FROM #temp");

            // Returns no row when every clothingid is known; otherwise str_check holds the unknown
            // ids joined by commas, the same way as in CheckSubValid.
            return db.QueryItem(sql.ToString(), new { });
        }
        #endregion

        #region 新增入库单

        /// <summary>
        /// Inserts the bill header; the id it gets is the new_id that the detail inserts below use
        /// as code.
        /// </summary>
        public void AddIndepot(DbBase db, object data) {
            db.Insert("u_indepot",data);
        }

        public void AddIndepotStyleSub(DbBase db, string str_sub,string new_id) {
            StringBuilder sql = new StringBuilder();
            // Builds one style row per style_id, with nums summed over that style's lines. The
            // boxid is 'L' plus a zero-padded row number in style_id order: the 1st style gets
            // L0001 and the 12th gets L0012. RIGHT keeps only four digits, so the 10000th style
            // would get L0000. The prices come from b_style through MAX, the discount is fixed at
            // 1, and s_price takes x_price. Lines whose clothingid is not in b_clothing are
            // silently dropped by the inner join.
            sql.AppendLine($@"
INSERT INTO dbo.u_indepotstyle(id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_id(),@new_id AS code,'L' + RIGHT('0000'+ CAST(CAST(ROW_NUMBER() OVER(ORDER BY b.style_id) AS INT) AS VARCHAR(10)),4) AS boxid,b.style_id,SUM(a.nums) AS nums,MAX(c.j_cost) AS j_cost,MAX(c.j_price) AS j_price,MAX(c.x_price) AS x_price,1 AS discount,MAX(c.x_price) AS x_price
FROM 
(
    {str_sub}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.b_style c ON b.style_id = c.id
GROUP BY b.style_id");
            db.Execute(sql.ToString(),new {new_id= new_id});
        }

        public void AddIndepotSub(DbBase db, string str_sub,string new_id) {
            StringBuilder sql = new StringBuilder();
            // Inserts one item row per str_sub line and links it to the style row of this bill
            // that has the same style_id; style_code holds that style row's id, and the prices are
            // copied from it. This must run after AddIndepotStyleSub, because a line with no style
            // row for new_id is dropped. Duplicate clothingid lines are inserted as separate rows.
            sql.AppendLine($@"INSERT INTO dbo.u_indepotsub(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price,comment)
SELECT dbo.func_id(),@new_id,c.id,b.id,a.nums,c.j_cost,c.j_price,c.x_price,c.discount,c.s_price,c.comment
FROM 
(
   {str_sub}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.u_indepotstyle c ON c.style_id = b.style_id
WHERE c.code=@new_id");
            db.Execute(sql.ToString(), new { new_id = new_id });
        }
        #endregion

        #region 更新入库单汇总
        /// <summary>
        /// 更新入库单汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void UpdateInDepotSummany(DbBase db, string code) {
            // An aggregate with no GROUP BY always returns one row, so Rows[0] exists even when
            // the bill has no lines; the sums are then DBNull. code is the header id, as the id =
            // code condition shows.
            DataTable dt = GetInDepotSummany(db, code);
            db.Update("u_indepot", new {
                znums =dt.Rows[0]["znums"],
                spsums= dt.Rows[0]["spsums"],
                jcsums= dt.Rows[0]["jcsums"],
                xpsums = dt.Rows[0]["xpsums"],
                jpsums =dt.Rows[0]["jpsums"]
            },new { id=code});
        }

        /// <summary>
        /// 获取入库单明细汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataTable GetInDepotSummany(DbBase db, string code) {
            // Each total multiplies per line, then sums: two lines with nums 2 and 3 and s_price
            // 10 give znums 5 and spsums 50.
            return db.QueryTable(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_indepotsub where code=@code", new { code =code});
        }
        #endregion

        #region 删除数量为0的明细
        /// <summary>
        /// 删除数量为0的明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void DeleteInDepotSubByNumsInZero(DbFactory db, string id) {
            // Zero-quantity lines are deleted first so that the second statement sees only the
            // remaining lines. It then removes this bill's style rows that no remaining line
            // points to through style_code. In the reverse order, a style row still referenced by
            // zero-quantity lines would survive. Header totals are not changed here;
            // UpdateInDepotSummany is what recomputes them.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_indepotsub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_indepotstyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_indepotsub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id});
        }
        #endregion
        #region 出库单相关
        #region 出库计划单相关
        #region 检查出库计划单号是否存在
        /// <summary>
        /// 检查出库计划单号在WMS里面否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cz_code"></param>
        /// <returns></returns>
        public DbObject CheckOutDepotPlanByCodeExists(DbBase db, string cz_code) {
            StringBuilder sqltxt = new StringBuilder();
            // Outbound counterpart of the plan-code lookup; it also has no NOT EXISTS check, so an
            // already-billed outbound plan is still returned.
            sqltxt.AppendLine(@"
SELECT
      A.id ,
      A.code ,
      isnull(a.znums,0) as znums,
      A.supplier_id
FROM  dbo.view_u_outdepotplan A
      INNER JOIN dbo.view_b_depot B ON A.depot_id = B.id
      INNER JOIN dbo.view_b_supplier C ON A.supplier_id = C.id
WHERE A.sure = 1 AND ISNULL(B.wms_depot_set, 0) = 1 and a.code=@cz_code
 ");
            return db.QueryItem(sqltxt.ToString(), new { cz_code = cz_code });
        }
        #endregion

        #region 检查供应商是否存在
        /// <summary>
        /// 检查供应商是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbObject CheckSupplierExists(DbBase db, string code) {
            StringBuilder sql = new StringBuilder();
            // "0" or "" picks the earliest-created active supplier (states > 0, ordered by
            // cr_date). A null code does not take this branch: it takes the supplierid = @code
            // branch with "" bound, and finds a row only if some supplierid is empty.
            if (code == "0" || code== "") {
                sql.AppendLine("SELECT TOP 1 * FROM view_b_supplier a WHERE ISNULL(a.states,0) >0  ORDER BY a.cr_date");
            } else {
                sql.AppendLine("SELECT * FROM view_b_supplier AS a WHERE a.supplierid=@code and ISNULL(a.states,0) >0 ");
            }
            // The ?? "" only keeps the parameter from being null; the first branch does not
            // reference @code.
            return db.QueryItem(sql.ToString(), new { code = code ?? "" });
        }
        #endregion
        #endregion

        #region 出库单号是否已经导入系统
        /// <summary>
        /// 出库单号是否已经导入系统
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool ExistsOutDepotBill(DbFactory db, object data) {
            // Same check as ExistsInDepotBill, but against outbound bills.
            return db.ExistsSql("select top 1 1 from u_outdepot where bill=@bill ", data);
        }
        #endregion

        #region 新增出库单
        public void AddOutdepot(DbBase db, object data) {
            // Inserts the outbound header whose id the detail inserts use as new_id.
            db.Insert("u_outdepot", data);
        }

        public void AddOutdepotStyleSub(DbBase db, string str_sub, string new_id) {
            StringBuilder sql = new StringBuilder();
            // Same aggregation as the inbound style insert: one row per style_id, with boxid
            // L0001, L0002, … in style_id order and s_price taken from x_price; unknown clothingid
            // lines are dropped.
            sql.AppendLine($@"
INSERT INTO dbo.u_outdepotstyle(id,code,boxid,style_id,nums,j_cost,j_price,x_price,discount,s_price)
SELECT dbo.func_id(),@new_id AS code,'L' + RIGHT('0000'+ CAST(CAST(ROW_NUMBER() OVER(ORDER BY b.style_id) AS INT) AS VARCHAR(10)),4) AS boxid,b.style_id,SUM(a.nums) AS nums,MAX(c.j_cost) AS j_cost,MAX(c.j_price) AS j_price,MAX(c.x_price) AS x_price,1 AS discount,MAX(c.x_price) AS x_price
FROM 
(
    {str_sub}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.b_style c ON b.style_id = c.id
GROUP BY b.style_id");
            db.Execute(sql.ToString(), new { new_id = new_id });
        }

        public void AddOutdepotSub(DbBase db, string str_sub, string new_id) {
            StringBuilder sql = new StringBuilder();
            // Item rows join the outbound style rows for new_id, so AddOutdepotStyleSub must have
            // run first for the same new_id.
            sql.AppendLine($@"INSERT INTO dbo.u_outdepotsub(id,code,style_code,clothing_id,nums,j_cost,j_price,x_price,discount,s_price,comment)
SELECT dbo.func_id(),@new_id,c.id,b.id,a.nums,c.j_cost,c.j_price,c.x_price,c.discount,c.s_price,c.comment
FROM 
(
   {str_sub}
) AS a
INNER JOIN dbo.b_clothing b ON a.clothingid = b.clothingid
INNER JOIN dbo.u_outdepotstyle c ON c.style_id = b.style_id
WHERE c.code=@new_id");
            db.Execute(sql.ToString(), new { new_id = new_id });
        }
        #endregion

        #region 更新出库单汇总
        /// <summary>
        /// 更新出库单汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void UpdateOutDepotSummany(DbBase db, string code) {
            // Writes the totals onto the outbound header whose id is code; when there are no lines
            // the values are DBNull.
            DataTable dt = GetOutDepotSummany(db, code);
            db.Update("u_outdepot", new {
                znums = dt.Rows[0]["znums"],
                spsums = dt.Rows[0]["spsums"],
                jcsums = dt.Rows[0]["jcsums"],
                xpsums = dt.Rows[0]["xpsums"],
                jpsums = dt.Rows[0]["jpsums"]
            }, new { id = code });
        }

        /// <summary>
        /// 获取出库单明细汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataTable GetOutDepotSummany(DbBase db, string code) {
            // Same per-line products and sums as the inbound summary, over u_outdepotsub.
            return db.QueryTable(@"select sum(nums) as znums,sum(nums*s_price) as spsums,sum(nums*j_cost) as jcsums,
sum(nums*x_price) as xpsums,sum(nums*j_price) as jpsums from u_outdepotsub where code=@code", new { code = code });
        }
        #endregion

        #region 删除数量为0的明细
        /// <summary>
        /// 删除数量为0的明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void DeleteOutDepotSubByNumsInZero(DbFactory db, string id) {
            // Deletes zero-quantity lines, then the style rows left without any line; the totals
            // must be recomputed afterwards with UpdateOutDepotSummany.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_outdepotsub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_outdepotstyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_outdepotsub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new { id = id });
        }
        #endregion
        #endregion
    }
}
