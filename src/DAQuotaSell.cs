/*
 * Data access for sell (shipping) documents in a warehouse interface. It pages through documents
 * waiting to be picked and attaches their barcode lines, and it builds packing boxes and their
 * lines. It rewrites the document's lines from the packed quantities and recomputes totals, runs
 * the audit and reverse-audit checks, keeps logistics records and sets return end dates. Every
 * method works only through the db object it is given, so no state is shared between calls.
 * UpdateSell has to run its steps in a fixed order: clear quantities, merge box sums, delete zero
 * lines, then refresh totals.
 */
using Cloud.Public.Entity;
using System;
using System.Linq;
using System.Text;
using Cloud.Public;

namespace BRARINO.WmsIntf.DataAccess
{
    /// <summary>
    /// Has no fields, so any instance behaves the same. ChkSure and Sure create a fresh instance
    /// just to reach the helper methods.
    /// </summary>
    public class DAQuotaSell
    {
        /// <summary>
        /// 取分页数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public DbPageTable GetPageQuotaSell(DbFactory db, DbPageTable pt, DbObject p)
        {
            // A document qualifies only when all of these hold: it is marked for picking, its
            // state is below 2, and it is not merged into a picking list. Its pick row must be
            // missing or in state 0, its sending depot must have the WMS flag set, and its d_type
            // must not be negative. Each contact field takes the u_logistics value first and falls
            // back to the depot master, then to an empty string. For example, the phone is tried
            // as phone, then mobile, then st_phone, then st_tel.
            StringBuilder stb = new StringBuilder();
            stb.Append(@"
SELECT
      A.id,
      A.code ,
      CONVERT(VARCHAR(10), A.set_date, 120) AS set_date ,
      CONVERT(VARCHAR(19), A.[crdate], 120) AS crdate ,
      A.cr_name ,
      CONVERT(VARCHAR(19), e.tz_date, 120) AS tz_date ,
	  isnull(e.tz_name,'') as tz_name,
      ISNULL(A.selltype, '') AS selltype ,
      ISNULL(A.salestype, '') AS salestype ,
      B.depotid AS set_depotid,
      B.s_name AS set_depot_name ,
	  ISNULL(l.set_name,ISNULL(b.st_lx_name,'')) AS set_name,
	  ISNULL(l.set_province,ISNULL(b.st_province,'')) AS set_province,
	  ISNULL(l.set_phone,ISNULL(L.set_mobile,ISNULL(b.st_phone,ISNULL(b.st_tel,'')))) AS set_phone,
	  ISNULL(l.set_address,ISNULL(b.st_add,'')) AS set_address,
	  C.depotid AS get_depotid,
      C.s_name AS get_depot_name ,
	  ISNULL(l.get_name,ISNULL(c.st_lx_name,'')) AS get_name,
	  ISNULL(l.get_province,ISNULL(c.st_province,'')) AS get_province,
	  ISNULL(l.get_phone,ISNULL(L.get_mobile,ISNULL(c.st_phone,ISNULL(c.st_tel,'')))) AS get_phone,
	  ISNULL(l.get_address,ISNULL(c.st_add,'')) AS get_address,
	  ISNULL(l.exp_name,isnull(C.st_fax,'')) as exp_name,
	  ISNULL(l.comment,isnull(C.st_number,'')) as exp_comment,
      --C.supplierid ,
      --C.s_name AS supplier_name ,
      isnull(a.znums,0) as znums,
      ISNULL(A.comment, '') AS set_comment
FROM  dbo.view_u_sell A
      INNER JOIN dbo.view_b_depot B ON A.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON A.depot_id =c.id
	  LEFT JOIN u_sellpick e ON a.id = e.code
      LEFT JOIN u_logistics l ON A.id=L.code
WHERE ISNULL(bypick,0) = 1 AND a.states < 2  AND ISNULL(a.byselljh,0) = 0 AND ISNULL(e.states,0)=0 --待捡货
AND ISNULL(B.wms_depot_set,0)=1 
AND ISNULL(A.d_type,0) >=0   --退货收货差异产生的发货单屏蔽
");
            // A filter is appended only when its key exists and its value is non-empty. Missing or
            // blank bounds therefore leave that side of the range open.
            if (p.ContainsKey("set_date_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_begin")))
                {
                    // Dates are compared as text in style 120 (yyyy-mm-dd). The bound must be
                    // given in the same fixed-width form for the text order to match the date
                    // order.
                    stb.Append(" AND CONVERT(VARCHAR(10), A.set_date, 120)>=@set_date_begin ");
                }
            }
            if (p.ContainsKey("set_date_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_date_end")))
                {
                    stb.Append(" AND CONVERT(VARCHAR(10), A.set_date, 120)<=@set_date_end ");
                }
            }
            if (p.ContainsKey("crdate_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_begin")))
                {
                    // crdate is compared as 19-character text (yyyy-mm-dd hh:mi:ss). An end bound
                    // that carries only the date sorts before any time on that same day, because
                    // the space after the date is lower than a digit. So that day's rows fall
                    // outside the range unless the bound includes a time.
                    stb.Append(" AND CONVERT(VARCHAR(19), A.crdate, 120)>=@crdate_begin ");
                }
            }
            if (p.ContainsKey("crdate_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("crdate_end")))
                {
                    stb.Append(" AND CONVERT(VARCHAR(19), A.crdate, 120)<=@crdate_end ");
                }
            }
            if (p.ContainsKey("tz_date_begin"))
            {
                if (!string.IsNullOrEmpty(p.GetString("tz_date_begin")))
                {
                    // tz_date comes from the left-joined pick row. When that row is missing, the
                    // converted value is NULL and the comparison is not true, so the row is
                    // filtered out whenever either tz_date bound is used.
                    stb.Append(" AND CONVERT(VARCHAR(19), e.tz_date, 120)>=@tz_date_begin ");
                }
            }
            if (p.ContainsKey("tz_date_end"))
            {
                if (!string.IsNullOrEmpty(p.GetString("tz_date_end")))
                {
                    stb.Append(" AND CONVERT(VARCHAR(19), e.tz_date, 120)<=@tz_date_end ");
                }
            }
            if (p.ContainsKey("set_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("set_depotid")))
                {
                    // The depot filters compare the depot code (depotid) from the depot view, not
                    // the internal id used in the joins.
                    stb.Append(" AND B.depotid=@set_depotid ");
                }
            }
            if (p.ContainsKey("get_depotid"))
            {
                if (!string.IsNullOrEmpty(p.GetString("get_depotid")))
                {
                    stb.Append(" AND c.depotid=@get_depotid ");
                }
            }
            // The SQL text and key column are set on the page object before PageQuery runs, which
            // takes both from pt.
            pt.Sql = stb.ToString();
            pt.PrimaryKey = " crdate ";

            // All eight parameters are always passed. Ones whose filter was not appended are
            // simply not referenced by the SQL.
            var list = db.PageQuery(pt, new
            {
                set_date_begin = p.GetString("set_date_begin"),
                set_date_end = p.GetString("set_date_end"),
                crdate_begin = p.GetString("crdate_begin"),
                crdate_end = p.GetString("crdate_end"),
                tz_date_begin = p.GetString("tz_date_begin"),
                tz_date_end = p.GetString("tz_date_end"),
                set_depotid = p.GetString("set_depotid"),
                get_depotid = p.GetString("get_depotid")
            });
            if (list != null && list.Data != null)
            {
                if (list.Data.Count > 0)
                {
                    // Runs one extra query per row on the page, so the cost grows with the page
                    // size.
                    for (int i = 0; i < list.Data.Count; i++)
                    {
                        // The document id from the row is the code that its lines are stored
                        // under.
                        DbArray skus = SelQuotaSellSub(db, list.Data[i]["id"].ToString());
                        // The "skus" key is added only when lines exist. Rows without lines have
                        // no "skus" entry at all rather than an empty array.
                        if (skus != null && skus.Count > 0)
                        {
                            list.Data[i].Add("skus", skus);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 取单据款式明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbArray SelQuotaSellSub(DbFactory db, string id)
        {
            // The inner join to the clothing view leaves out any line whose clothing_id has no
            // clothing row. A NULL quantity is reported as 0.
            StringBuilder stb = new StringBuilder();
            stb.Append(@"
SELECT
      B.clothingid ,
      B.styleid ,
      B.colorid ,
      B.sizeid ,
      isnull(A.nums,0) as nums
      --isnull(A.comment,'') AS sub_comment
FROM  dbo.view_u_sellsub A
      INNER JOIN dbo.view_b_clothing B ON A.clothing_id = B.id
WHERE A.code = @id
");
            return db.Query(stb.ToString(), new
            {
                id = id
            });
        }
        /// <summary>
        /// 查找来源
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbObject getSellczid(DbBase db, string code)
        {
            // Returns the sell header plus the contact data of both depots. The phone falls back
            // from st_phone to st_tel, and the express name and comment fall back to an empty
            // string.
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
      c.st_add AS get_st_add,
	  isnull(C.st_fax,'') as exp_name,
	  isnull(C.st_number,'') as exp_comment
FROM  dbo.view_u_sell a
      INNER JOIN dbo.view_b_depot B ON a.setdepot_id = B.id
      INNER JOIN dbo.view_b_depot c ON a.depot_id = c.id
WHERE code=@code ";
            // QueryItem yields a single object for the one header matching the given code.
            return db.QueryItem(sql, new
            {
                code = code
            });
        }

        /// <summary>
        /// 是否已生成装箱单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Existstmbox(DbFactory db, object data)
        {
            // data must carry a cz_id property. The result is true as soon as any box row refers
            // to that source document.
            return db.ExistsSql(@"select top 1 1 from view_u_tmbox where cz_id=@cz_id ", data);
        }
        /// <summary>
        /// 获取配货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject getQuota(DbFactory db, string id)
        {
            string sql = "select * from view_u_quota where id = @id";
            return db.QueryItem(sql, new
            {
                id = id
            });
        }
        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DbArray getsellsub(DbBase db, string code)
        {
            // The inner join keeps only lines whose clothing_id exists in b_clothing and adds the
            // barcode to each line.
            string sql = @"SELECT a.*,b.clothingid FROM dbo.view_u_sellsub a,dbo.b_clothing b 
                WHERE a.clothing_id=b.id and a.code=@code";
            // db must actually be a DbFactory instance, otherwise the cast throws
            // InvalidCastException.
            return ((DbFactory)db).Query(sql, new
            {
                code = code
            });
        }
        #region 检查条码的有效性
        /// <summary>
        /// 检查是否有重复的条码存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="str_sub"></param>
        /// <returns></returns>
        public DbObject CheckSubValid(DbBase db, string str_sub)
        {
            // str_sub is SQL text for a SELECT returning a clothingid column, and it is inserted
            // verbatim into the statement. clothingid must be text for the ',' + clothingid
            // concatenation.
            StringBuilder stb = new StringBuilder();
            // ROW_NUMBER counts each barcode's occurrences, and rows numbered above 1 are repeats.
            // For example, a barcode listed three times gets 1, 2 and 3, so two rows go to #temp
            // and the barcode appears twice in str_check. STUFF drops the leading comma. With no
            // repeats, #temp is empty and no row is returned, so the result is empty.
            stb.AppendLine(string.Format(@"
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
            return db.QueryItem(stb.ToString(), new { });
        }
        /// <summary>
        /// 检查条码是否有效
        /// </summary>
        /// <param name="db"></param>
        /// <param name="str_sub"></param>
        /// <returns></returns>
        public DbObject CheckSubClothingValid(DbBase db, string str_sub)
        {
            StringBuilder stb = new StringBuilder();
            // Same pattern as the duplicate check, but #temp keeps the barcodes that the left join
            // cannot match in b_clothing. The result is empty when every barcode is known.
            stb.AppendLine(string.Format(@"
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
            return db.QueryItem(stb.ToString(), new { });
        }
        #endregion
        /// <summary>
        /// 检查是否存在参照的明细未审核单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cz_id"></param>
        /// <param name="dtype"></param>
        /// <returns></returns>
        public bool ExistsFormChksure(DbBase db, string cz_id, int dtype)
        {
            // True when the parent form of the given dtype and id exists and is already audited
            // (chk_sure above 0). As in getsellsub, db must be a DbFactory.
            string sql = "select 1 from [view_tmbox_parent_form] where dtype = @dtype and id = @cz_id and chk_sure > 0";
            return ((DbFactory)db).ExistsSql(sql, new
            {
                cz_id = cz_id,
                dtype = dtype
            });
        }
        /// <summary>
        /// 新增装箱单到U_TMBOX
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void addTmbox(DbBase db, object data)
        {
            // Inserts one u_tmbox row built from data's properties.
            db.Insert("u_tmbox", data);

        }
        /// <summary>
        /// 删除明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void delTmboxSub(DbFactory db, string code)
        {
            // Removes every line whose code is the given box id.
            db.Delete("u_tmboxsub", new { code = code });
        }
        /// <summary>
        /// 新增装箱单明细到U_TMBOXSUB
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public int addTmboxSub(DbFactory db, object data)
        {
            // The barcode is resolved to the clothing id inside the INSERT. If no clothing row has
            // @clothingid, the SELECT yields nothing and no line is inserted. TOP 1 limits it to
            // one line if several rows share the barcode. data needs id, code, nums and
            // clothingid.
            string sql = @"
INSERT  INTO [dbo].[u_tmboxsub]
        ( [id] ,
          [code] ,
          [clothing_id] ,
          [nums] 
        )
        SELECT TOP 1
            @id AS id,
            @code AS code,
            A.[id] AS clothing_id,
			@nums AS nums 
    FROM
            [dbo].[b_clothing] A
            WHERE A.[clothingid]=@clothingid ";
            // Returns the value reported by Execute for this statement.
            return db.Execute(sql, data);
        }
        /// <summary>
        /// 更新汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void updateBoxSummary(DbBase db, string id)
        {
            // The CTE aggregates without GROUP BY, so it always yields one row. A box whose lines
            // were all removed gets SUM NULL, which isnull turns into 0 rather than leaving the
            // old total.
            string sql = @"with sub as
(
    select @id as code,sum(nums) as znums from u_tmboxsub where code=@id
)
update a
set a.znums = isnull(b.znums,0)
from u_tmbox a,sub b where a.id=b.code;";
            db.Execute(sql, new { id = id });
        }
        /// <summary>
        /// 装箱后更新发货单
        /// 1、清空发货单所有明细数量
        /// 2、从装箱单统计出来的数量写入发货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id">发货单id</param>
        public void UpdateSell(DbFactory db, string id)
        {
            //清空发货单所有明细数量
            clearSubNums(db, "u_sellsub", id);
            //从装箱单获取明细齐到发货单明细
            DbArray value = getTmboxsub(db, id);
            // Each row from getTmboxsub already holds clothing_id and the summed nums. Adding id
            // supplies the @id that updateSellSub's SQL expects.
            foreach (DbObject dv in value)
            {
                dv.Add("id", id);
                // Quantities are overwritten, not added. That is correct only because clearSubNums
                // ran first and getTmboxsub already summed each clothing across all boxes.
                updateSellSub(db, id, dv);
            }
            //删除明细数量为0的
            DeleteSellSubNumsByZero(db, id);
            // Totals are refreshed last, after zero lines and empty styles are gone, so the header
            // and style sums cover only packed lines.
            refreshSell2(db, id);
        }
        /// <summary>
        /// 清空发货单数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="id"></param>
        public void clearSubNums(DbFactory db, string tablename, string id)
        {
            // Sets nums to 0 on every row of the given table whose code is the document id. Lines
            // that are not packed afterwards stay at 0 and are later deleted.
            db.Update(tablename, new { nums = 0 }, new { code = id });
        }
        /// <summary>
        /// 获取装箱明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public DbArray getTmboxsub(DbFactory db, string id)
        {
            // Sums quantities of all boxes that reference the sell document (cz_id), one row per
            // clothing, and skips zero or NULL quantities. For example, boxes holding 3 and 2 of
            // one clothing give a single row with nums 5.
            string sql = @"SELECT a.clothing_id,sum(a.nums) as nums
FROM u_tmboxsub a,dbo.u_tmbox b
WHERE a.code=b.id AND b.cz_id=@id
	AND ISNULL(a.nums,0)>0
group by a.clothing_id";
            return db.Query(sql, new
            {
                id = id
            });
        }
        /// <summary>
        /// 更新u_sellsub
        /// </summary>
        /// <param name="db"></param>
        /// <param name="obj"></param>
        public void updateSellSub(DbFactory db, string id, DbObject obj)
        {
            // The first MERGE adds a style row for the clothing's style when this document has
            // none yet. It copies cost and prices from b_clothing, with discount 1, s_price equal
            // to x_price, and the fixed boxid 'L00001'. The second MERGE can then always find that
            // style row. It joins on the style row's id and the clothing id: a match sets nums to
            // @nums, and a miss inserts a line priced from the style row.
            string sql = @"MERGE INTO dbo.u_sellstyle AS aa
USING
(
	SELECT t1.style_id,t1.j_cost,t1.x_price,t1.j_price
	FROM dbo.b_clothing t1
	WHERE t1.id = @clothing_id
	) bb ON aa.code = @id AND aa.style_id=bb.style_id
WHEN NOT MATCHED THEN INSERT(id,code,boxid,style_id,j_cost,j_price,discount,x_price,s_price)
VALUES(dbo.func_newid(),@id,'L00001',bb.style_id,bb.j_cost,bb.j_price,1,bb.x_price,bb.x_price);

MERGE INTO u_sellsub AS aa
USING
(
	SELECT t2.id AS style_code,t1.id AS clothing_id,@nums AS nums,
			t2.j_cost,t2.j_price,t2.x_price,t2.s_price,t2.discount
	FROM dbo.b_clothing t1,u_sellstyle t2
	WHERE t1.id = @clothing_id AND t1.style_id=t2.style_id
        AND t2.code = @id
	) AS bb ON aa.code = @id AND aa.style_code=bb.style_code
        AND aa.clothing_id=bb.clothing_id
WHEN MATCHED THEN UPDATE SET nums=bb.nums
WHEN NOT MATCHED THEN INSERT(id,code,style_code,clothing_id,nums,j_cost,j_price,discount,x_price,s_price)
VALUES(dbo.func_newid(),@id,bb.style_code,bb.clothing_id,@nums,bb.j_cost,bb.j_price,bb.discount,bb.x_price,bb.s_price);";
            // obj must provide id, clothing_id and nums.
            db.Execute(sql, obj);
        }
        /// <summary>
        /// 删除数量为0的款式和款色码
        /// </summary>
        /// <param name="id"></param>
        public void DeleteSellSubNumsByZero(DbFactory db, string id)
        {
            // Zero lines are deleted first, so the second statement also removes style rows whose
            // lines were all zero. Reversing the order would leave those style rows in place.
            StringBuilder stb = new StringBuilder();
            stb.AppendLine(@"--删除数量为0的明细
DELETE a FROM u_sellsub a WHERE a.code = @id AND a.nums= 0

--删除数量为0的款式明细
DELETE a FROM dbo.u_sellstyle a
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_sellsub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id");
            db.Execute(stb.ToString(), new
            {
                id = id
            });
        }
        /// <summary>
        /// 更新汇总信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void refreshSell2(DbFactory db, string id)
        {
            // Style quantities are reset to 0 first because the MERGE only updates styles that
            // still have lines. The header sums each line's quantity times its price. For example,
            // lines of 2 at x_price 10 and 3 at x_price 20 give znums 5 and xpsums 80.
            string sql = @"UPDATE dbo.u_sellstyle SET nums = 0 WHERE code=@code;
MERGE INTO u_sellstyle AS aa
USING
(
	SELECT a.style_code,SUM(a.nums) AS nums
	FROM dbo.u_sellsub a
	WHERE a.code = @code
	GROUP BY a.style_code
	) AS bb ON aa.id = bb.style_code AND aa.code = @code
WHEN MATCHED THEN UPDATE SET aa.nums=bb.nums;

MERGE INTO dbo.u_sell AS aa
USING
(
	SELECT SUM(a.nums) AS znums,SUM(nums*a.j_cost) AS jcsums,
		SUM(nums*a.j_price) AS jpsums,
        SUM(nums*a.x_price) AS xpsums,
		SUM(nums*a.s_price) AS spsums
	FROM dbo.u_sellsub a
    WHERE a.code=@code
	) AS bb ON aa.id = @code
WHEN MATCHED THEN UPDATE SET aa.znums=bb.znums,
	aa.jcsums=bb.jcsums,aa.jpsums=bb.jpsums,
	aa.xpsums=bb.xpsums,aa.spsums=bb.spsums;";
            db.Execute(sql, new
            {
                code = id
            });
        }
        #region 更新u_selpick,新增汇总箱数，把状态设置为已装箱，0003
        /// <summary>
        /// 新增每箱的尺码汇总
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void addBoxCount(DbBase db, object data)
        {
            // Upserts the pick row of a document. A new row takes every passed value. An existing
            // row is forced to state 4 whatever @states holds, adds box_count and box_nums to the
            // old values (NULL counts as 0), and overwrites only the take fields. For example, an
            // existing box_count of 2 plus 1 becomes 3. data must supply all nine parameters.
            string sql = @"MERGE INTO dbo.u_sellpick  AS aa
USING
(
	SELECT @code AS code,@states AS states,@prn_count AS prn_count,
		@box_nums AS box_nums,@tz_name AS tz_name,@tz_date AS tz_date,
		@box_count AS box_count,@take_name as take_name,@take_date as take_date
	) AS bb ON aa.code = bb.code
WHEN NOT MATCHED THEN INSERT(code,states,prn_count,box_nums,tz_name,tz_date,box_count,take_name,take_date)
	VALUES(bb.code,bb.states,bb.prn_count,bb.box_nums,bb.tz_name,bb.tz_date,bb.box_count,bb.take_name,bb.take_date)
WHEN MATCHED THEN UPDATE SET 
                            aa.states=4,
                            aa.box_count=ISNULL(aa.box_count,0) + bb.box_count,
                            aa.box_nums=ISNULL(aa.box_nums,0) + bb.box_nums,
                            aa.take_name=bb.take_name,
                            aa.take_date=bb.take_date
;";
            db.Execute(sql, data);
        }

        #endregion 
        /// <summary>
        /// 删除物流
        /// </summary>
        /// <param name="db"></param>
        /// <param name="code"></param>
        public void delLogistics(DbFactory db, string code)
        {
            // Logistics rows are keyed by code, which holds the sell document id, as in the page
            // query's join.
            db.Delete("u_logistics", new { code = code });
        }
        /// <summary>
        /// 获取物流
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject GetLogistics(DbFactory db, string id)
        {
            // Returns a single logistics record for the document id.
            return db.QueryItem("select * from u_logistics where code = @id", new { id = id });
        }
        /// <summary>
        /// 新增发货单物流明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        public void AddLogisticeItem(DbFactory db, object data)
        {
            db.Insert("u_logistics", data);
        }
        /// <summary>
        /// 修改发货单物流明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <param name="where"></param>
        public void EditLogisticeItem(DbFactory db, object data, object where)
        {
            // where decides which logistics rows receive data's values.
            db.Update("u_logistics", data, where);

        }
        /// <summary>
        /// 保存运单号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="bill"></param>
        /// <param name="comment"></param>
        /// <param name="id"></param>
        public void SaveSellBill(DbFactory db, string bill, string comment, string id)
        {
            // bill is always overwritten, even with NULL. comment keeps its old value only when
            // @comment is NULL, so an empty string does replace it.
            string sql = @"update u_sell set bill=@bill,comment=isnull(@comment,comment) where id=@id";
            db.Execute(sql, new
            {
                bill = bill,
                comment = comment,
                id = id
            });
        }
        /// <summary>
        /// 发货单审核
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="date"></param>
        /// <param name="UserId"></param>
        /// <param name="UserName"></param>
        public void ChkSure(DbFactory db, string id, DateTime date, string UserId, string UserName, string comment,bool selljh=true)
        {
            // The checks run in order, and the first failure throws ResultException with its
            // message. Nothing is written until every check has passed.
            DAQuotaSell da = new DAQuotaSell();
            var value = da.getItem(db, id);
            if (value.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (value.GetInt32("chk_sure") > 0)
            {
                throw new ResultException("单据已审核，不允许此操作！");
            }
            if (value.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            if (da.getSubCount(db, id) == 0)
            {
                throw new ResultException("没有单据明细，不允许此操作！");
            }
            // Refused when an audited inventory at the sending depot is dated on or after the
            // audit date.
            if (da.checkInventory(db, value.GetString("setdepot_id"), date))
            {
                throw new ResultException("审核日期之后发货地有盘点单审核，不允许此操作！");
            }
            // The lock date returned is one day after the depot's lock day. For example, with a
            // lock on day D, an audit dated D is refused and one dated D+1 passes.
            if (da.GetdepotLockdate(db, value.GetString("setdepot_id")) > date.Date)
            {
                throw new ResultException("发货地已锁帐，不允许此操作！");
            }
            // Passing selljh false skips the check for a generated picking list.
            if (selljh)
            {
                if (da.checkSelljh(db, id))
                {
                    throw new ResultException("单据已合并生成捡货单，不允许审核！");
                }
            }

            // Zero-quantity lines and the styles left without lines are removed before the header
            // is marked audited.
            da.DeleteSellSubByNumsInZero(db, id);

            da.chkSureTable(db, "u_sell", new { chk_sure = 1, sure = 1, chk_date = date, chk_zdr_id = UserId, chk_name = UserName, comment = comment }, id);

            // Moves the document's pick row to state 3.
            da.editPick(db, new { states = 3 }, new { code = id });

            // The log stores value, which is the header as read before the update.
            LogHelper2.Add(UserName, 1021003, EnumLogType2.check, id, value.GetString("code"), date, JsonHelper.ModelToJson(value));
        }
        /// <summary>
        /// 反审核
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="date"></param>
        public void Sure(DbFactory db, string id, DateTime date, string UserId, string UserName, string comment,bool retback)
        {
            // Same check-then-write pattern as ChkSure: every check throws before any update
            // happens.
            DAQuotaSell da = new DAQuotaSell();
            var value = da.getItem(db, id);
            if (value.IsEmpty())
            {
                throw new ResultException("单据不存在，不允许此操作！");
            }
            if (value.GetInt32("chk_sure") == 0)
            {
                throw new ResultException("单据没有审核，不允许此操作！");
            }
            if (value.GetInt32("sure") > 0)
            {
                throw new ResultException("单据已登帐，不允许此操作！");
            }
            // Refused when the stored audit date falls on a later day than the requested date.
            // Only the date parts are compared.
            if (value.GetDateTime("chk_date").Date > date.Date)
            {
                throw new ResultException("登帐日期不能小于审核日期，不允许此操作！");
            }
            // The closed-quota check runs only when the document references a source quota.
            if (value.GetString("cz_id") != "")
            {
                if (da.CheckQuotaOv(db, value.GetString("cz_id")))
                {
                    throw new ResultException("参照的配货单已结案，不允许反登账！");
                }
            }
            if (da.checkInventory(db, value.GetString("setdepot_id"), date))
            {
                throw new ResultException("登帐日期之后发货地有盘点单审核，不允许此操作！");
            }
            if (da.GetdepotLockdate(db, value.GetString("setdepot_id")) > date.Date)
            {
                throw new ResultException("发货地已锁帐，不允许此操作！");
            }

            // Writes chk_sure 2 together with the date and user, and moves the pick row to state
            // 4.
            da.chkSureTable(db, "u_sell", new { chk_sure = 2, sure = 1, chk_date = date, chk_zdr_id = UserId, chk_name = UserName, comment = comment }, id);

            da.editPick(db, new { states = 4 }, new { code = id });

            // The return end dates are set only when retback is true and GetDptAndMchInfo finds a
            // row.
            if (retback)
            {
                DbObject dpt = da.GetDptAndMchInfo(db, id);
                if (!dpt.IsEmpty())
                {
                    // Requires the merchant's back-control flag to be 1 and its control type to
                    // equal one fixed text. The calc_name then chooses the formula in
                    // SetEndDateByCalcName.
                    if(dpt.GetInt32("by_back_control")==1 &&
                        dpt.GetString("back_control_type").Equals("按季节控制可退金额"))
                    {
                        // The date is passed as text from DateTime.ToString, and SQL converts it
                        // in DATEADD.
                        da.SetEndDateByCalcName(db, id, date.ToString(), dpt.GetString("calc_name"));
                    }
                }
            }

            LogHelper2.Add(UserName, 1021003, EnumLogType2.un_check, id, value.GetString("code"), date, JsonHelper.ModelToJson(value));
        }
        /// <summary>
        /// 获取发货单表头融行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject getItem(DbFactory db, string id)
        {
            // Returns the raw u_sell header row, not the view used elsewhere.
            string sql = "select * from u_sell where id = @id";
            return db.QueryItem(sql, new
            {
                id = id
            });
        }
        /// <summary>
        /// 获取发货单明细数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int getSubCount(DbFactory db, string id)
        {
            // COUNT always returns one row, so GetInt32 has a value even when there are no lines.
            return db.QueryItem("select count(*) as c_count from u_sellsub where code = @id", new { id = id }).GetInt32("c_count");
        }
        /// <summary>
        /// 检查盘点日期
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool checkInventory(DbFactory db, string depot_id, DateTime date)
        {
            //取最大的盘点单日期
            DbObject value = db.QueryItem(@"select CAST(ISNULL(max(set_date),'1900-01-01') AS DATE) as date from 
view_u_inventory 
where chk_sure > 0 and depot_id = @depot_id and d_type in(0,1)
", new
            {
                depot_id = depot_id
            });
            if (value.IsEmpty())
            {
                return false;
            }
            // True when the latest inventory is on or after the operation date. For example, an
            // inventory on day D blocks an operation dated D but not one dated D+1.
            return value.GetDateTime("date").Date >= date.Date;
        }
        /// <summary>
        /// 取发货地锁帐日
        /// </summary>
        /// <param name="db"></param>
        /// <param name="depot_id"></param>
        /// <returns></returns>
        public DateTime GetdepotLockdate(DbFactory db, string depot_id)
        {
            // Adds one day to zmlockdate, so callers can refuse any date below the result. A NULL
            // lock date becomes 1900-01-02.
            DbObject value = db.QueryItem(@"SELECT dateadd(dd,1,ISNULL(zmlockdate,'1900-01-01')) AS lockdate 
FROM dbo.b_depot
WHERE id = @depot_id", new
            {
                depot_id = depot_id
            });

            return value.GetDateTime("lockdate").Date;
        }
        /// <summary>
        /// 检查是否存在生成的捡货单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool checkSelljh(DbFactory db, string id)
        {
            // True when any picking-list code references this sell document.
            string sql = "select id from u_selljhcode a where a.cz_id = @id";
            return db.ExistsSql(sql, new
            {
                id = id
            });
        }
        /// <summary>
        /// 删除数量都为0的明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        public void DeleteSellSubByNumsInZero(DbFactory db, string id)
        {
            // Same two deletes, in the same order and for the same reason, as
            // DeleteSellSubNumsByZero.
            db.Execute(@"--删除数量为0的明细
DELETE a FROM u_sellsub a WHERE a.code = @id AND a.nums=0

--删除数量为0的款式明细
DELETE a FROM dbo.u_sellstyle a 
WHERE NOT EXISTS (SELECT TOP 1 1 FROM u_sellsub t1 WHERE t1.code=@id AND t1.style_code=a.id)
AND a.code = @id", new
            {
                id = id
            });
        }
        /// <summary>
        /// 修改配货捡货表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <param name="where"></param>
        public void editPick(DbFactory db, object data, object where)
        {
            // Updates the u_sellpick rows matched by where with data's values.
            db.Update("u_sellpick", data, where);
        }
        /// <summary>
        /// 审核或反审核
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tablename"></param>
        /// <param name="data"></param>
        /// <param name="id"></param>
        public void chkSureTable(DbFactory db, string tablename, object data, string id)
        {
            // new { id } creates an anonymous object whose property is named id, so the update is
            // filtered on the id column.
            db.Update(tablename, data, new { id });
        }
        /// <summary>
        /// 检查参照的配货单是否结案
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cz_id"></param>
        /// <returns></returns>
        public bool CheckQuotaOv(DbFactory db, string cz_id)
        {
            // True when the referenced quota is marked closed (ov_sure 1).
            return db.ExistsSql(@"SELECT a.* FROM dbo.u_quota a WHERE a.id=@cz_id AND a.ov_sure=1", new { cz_id = cz_id });
        }
        #region 取门店给的的信息
        /// <summary>
        /// 取门店给的的信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public DbObject GetDptAndMchInfo(DbFactory db, string id)
        {
            // Returns a row only when the sending depot's d_type is below 79 and the receiving
            // depot's d_type is above 79. Otherwise the result is empty and Sure skips the end
            // dates. calc_name is empty when no type row matches the sell type.
            string sql = @"
select a.code,b.merchant_id,b.merchantid,b.merchantname,b.depotid,b.depotname,
b.depot_id,b.d_type,b.merchant_id,a.selltype as fh_typename,a.salestype
,ISNULL(b.by_back_control,0) AS by_back_control
,ISNULL(b.back_control_type,'') AS back_control_type
,ISNULL(d.calc_name,'') AS calc_name
from u_sell a (NOLOCK)
INNER JOIN
(
    SELECT aa.id as depot_id,aa.d_type,bb.id as merchant_id,bb.by_back_control,bb.back_control_type,
    bb.merchantid,bb.s_name as merchantname,aa.depotid,aa.s_name as depotname
    FROM B_DEPOT aa INNER JOIN B_MERCHANT bb on aa.parentid=bb.id
)b on a.depot_id=b.depot_id
INNER JOIN b_depot c ON a.setdepot_id=c.id
LEFT JOIN c_myn_oc_type d ON a.selltype=d.fh_typename
where a.id=@id
AND c.d_type<79
AND b.d_type>79;
";
            return db.QueryItem(sql, new
            {
                id = id
            });
        }
        #endregion
        /// <summary>
        /// 修改结束日期及起退日期
        /// </summary>
        /// <param name="db"></param>
        /// <param name="id"></param>
        /// <param name="date"></param>
        /// <param name="calc_name"></param>
        public void SetEndDateByCalcName(DbFactory db, string id, string date, string calc_name)
        {
            string sql = "";
            // Per-style mode: end dates are copied from the merchant-style table. Rows match on
            // sell type, sales type, the receiving depot's parent merchant and the style.
            if (calc_name.Equals("按款式退货日期计算"))
            {
                sql = @"
IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;

SELECT b.style_id,c.nums_enddate,c.sums_enddate
INTO #data
FROM u_sell a (NOLOCK) 
INNER JOIN u_sellstyle b (NOLOCK) ON a.id=b.code
INNER JOIN b_depot dpt (NOLOCK) ON a.depot_id=dpt.id
INNER JOIN c_myn_oc_s_mchstyle c ON (a.selltype=c.fh_typename AND a.salestype=c.salestype AND dpt.parentid=c.merchant_id AND b.style_id=c.style_id)
WHERE a.id=@id
";
            }
            else if (calc_name.Equals("按单据退货日期计算"))
            {
                // Per-document mode: both end dates are @date plus the merchant's DAYS, the same
                // for every style. For example, DAYS 30 gives both dates 30 days after @date.
                sql = @"
IF OBJECT_ID('tempdb..#data')<>0 DROP TABLE #data;

SELECT b.style_id, DATEADD(DAY,c.[DAYS],@date) AS nums_enddate,DATEADD(DAY,c.[DAYS],@date) AS sums_enddate
INTO #data
FROM u_sell a (NOLOCK) 
INNER JOIN u_sellstyle b (NOLOCK) ON a.id=b.code
INNER JOIN b_depot dpt (NOLOCK) ON a.depot_id=dpt.id
INNER JOIN c_myn_oc_s_mch c ON (a.selltype=c.fh_typename AND a.salestype=c.salestype AND dpt.parentid=c.merchant_id)
WHERE a.id=@id
";
            }
            else
            {
                // Any other calc name leaves the style rows unchanged.
                return;
            }
            // The shared update copies the computed dates onto this document's style rows, matched
            // by style_id.
            sql += @"
UPDATE A
SET A.nums_enddate=b.nums_enddate,A.sums_enddate=b.sums_enddate
FROM u_sellstyle a INNER JOIN #data b ON a.style_id=b.style_id
WHERE a.code=@id
";
            db.Execute(sql, new { id = id, date = date });
        }
    }
}
