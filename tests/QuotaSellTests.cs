/*
 * Tests DAQuotaSell: listing sell bills for shipping, packing goods into boxes, rebuilding sell
 * lines from boxes, logistics and waybill data, and the ChkSure and Sure state changes. Refuse
 * wraps Assert.Throws<ResultException>, so each rejected call is checked by its exact message. The
 * ChkSure and Sure tests walk through the refusals one by one and change seed rows between calls
 * so that the next check is reached. Each then makes successful calls and checks the bill head,
 * the u_sellpick state and, for Sure, the end dates on u_sellstyle.
 */
using System;
using System.IO;
using System.Linq;
using Cloud.Public;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    public class QuotaSellTests : TestDb
    {
        private readonly DAQuotaSell da = new DAQuotaSell();

        /// <summary>
        /// Assert.Throws matches the exact type, so only a ResultException passes; any other
        /// exception fails the test.
        /// </summary>
        private static void Refuse(string message, Action act)
        {
            Assert.Equal(message, Assert.Throws<ResultException>(act).Message);
        }

        [Fact]
        public void GetPageQuotaSell()
        {
            var pt = da.GetPageQuotaSell(db, Page(), P("set_depotid", "W01", "get_depotid", "S01"));
            Assert.Equal("FH001,FH002", Col(pt.Data, "code"));
            // FH001 is expected with an empty exp_name, while FH002 carries a different receiver,
            // phone, carrier and notifier.
            Assert.Equal("张三|020-1|李四|138|杭州路2号||A1,A2", string.Join("|", pt.Data[0]["set_name"], pt.Data[0]["set_phone"], pt.Data[0]["get_name"], pt.Data[0]["get_phone"], pt.Data[0]["get_address"], pt.Data[0]["exp_name"], Col((DbArray)pt.Data[0]["skus"], "clothingid")));
            Assert.Equal("物流收货人|139|杭州路2号|EMS|通知人", string.Join("|", pt.Data[1]["get_name"], pt.Data[1]["get_phone"], pt.Data[1]["get_address"], pt.Data[1]["exp_name"], pt.Data[1]["tz_name"]));
            // The tz_date bounds filter on notification date and leave only FH002.
            Assert.Equal("FH002", Col(da.GetPageQuotaSell(db, Page(), P("tz_date_begin", "2026-08-05", "tz_date_end", "2026-08-06")).Data, "code"));
            Assert.Equal("FH001", Col(da.GetPageQuotaSell(db, Page(), P("set_date_end", "2026-08-01", "crdate_end", "2026-08-01 23:00:00")).Data, "code"));
            // After SL2's pick record is set to state 3, only FH001 is listed, so the pick state
            // also takes part in the filter.
            db.Update("u_sellpick", new { states = 3 }, new { code = "SL2" });
            Assert.Equal("FH001", Col(da.GetPageQuotaSell(db, Page(), P("set_date_begin", "2026-08-01", "crdate_begin", "2026-08-01")).Data, "code"));
        }

        [Fact]
        public void Packing()
        {
            // Maps bill code FH001 to its sell row SL1 along with both depots' contact data; a
            // missing carrier comes back as an empty string.
            var sell = da.getSellczid(db, "FH001");
            Assert.Equal("SL1|总仓|020-1|138|", string.Join("|", sell["id"], sell["set_depot_name"], sell["set_st_phone"], sell["get_st_phone"], sell["exp_name"]));
            Assert.Equal("PH001", da.getQuota(db, "Q1").GetString("code"));
            Assert.Equal("A1,A2", Col(da.getsellsub(db, "SL1"), "clothingid"));
            Assert.Equal("A1", da.CheckSubValid(db, Sub + " UNION ALL SELECT 'A1', 1").GetString("str_check"));
            Assert.Equal("Q1", da.CheckSubClothingValid(db, Sub + " UNION ALL SELECT 'Q1', 1").GetString("str_check"));
            // SL1 has a row with third value 1 and SL2 one with 0; the check is true only for a
            // matching code and number whose row has the 1.
            db.Execute("INSERT INTO view_tmbox_parent_form VALUES ('SL1', 1, 1), ('SL2', 1, 0)", null);
            Assert.True(da.ExistsFormChksure(db, "SL1", 1));
            Assert.False(da.ExistsFormChksure(db, "SL1", 2));
            Assert.False(da.ExistsFormChksure(db, "SL2", 1));

            Assert.False(da.Existstmbox(db, new { cz_id = "SL1" }));
            da.addTmbox(db, new { id = "X1", code = "ZX001", cz_id = "SL1" });
            Assert.True(da.Existstmbox(db, new { cz_id = "SL1" }));
            // addTmboxSub returns affected rows: 1 for A1 and 0 for Q1, so only A1's 2 pieces
            // reach znums.
            Assert.Equal(1, da.addTmboxSub(db, new { id = "XB1", code = "X1", nums = 2, clothingid = "A1" }));
            Assert.Equal(0, da.addTmboxSub(db, new { id = "XB2", code = "X1", nums = 2, clothingid = "Q1" }));
            da.updateBoxSummary(db, "X1");
            Assert.Equal(2, db.QueryItem("select znums from u_tmbox where id='X1'", null).GetInt32("znums"));
            // After the box lines are deleted, recomputing the summary gives znums "0" rather than
            // an empty value.
            da.delTmboxSub(db, "X1");
            da.updateBoxSummary(db, "X1");
            Assert.Equal("0", db.QueryItem("select znums from u_tmbox where id='X1'", null).GetString("znums"));

            var box = new DbObject { { "code", "SL1" }, { "states", 1 }, { "prn_count", 0 }, { "box_nums", 5 }, { "tz_name", "通知" }, { "tz_date", "2026-08-05" }, { "box_count", 1 }, { "take_name", "甲" }, { "take_date", "2026-08-06" } };
            // The first call creates SL1's pick record with the given state, box count, pieces and
            // taker.
            da.addBoxCount(db, box);
            Assert.Equal("1|1|5|甲", string.Join("|", db.QueryItem("select states, box_count, box_nums, take_name from u_sellpick where code='SL1'", null).Values));
            box["take_name"] = "乙";
            // A second call for the same code adds to the totals (1+1 boxes, 5+5 pieces), replaces
            // take_name, stores tz_name and moves states to 4.
            da.addBoxCount(db, box);
            Assert.Equal("4|2|10|乙|通知", string.Join("|", db.QueryItem("select states, box_count, box_nums, take_name, tz_name from u_sellpick where code='SL1'", null).Values));
        }

        [Fact]
        public void UpdateSell()
        {
            // Boxes X1 and X2 belong to SL1 and X3 to SL2; SL1 totals K1 1+2=3 and K3 2, and X3's
            // 9 pieces of K2 must not appear.
            db.Execute("INSERT INTO u_tmbox (id, cz_id) VALUES ('X1', 'SL1'), ('X2', 'SL1'), ('X3', 'SL2');"
                + "INSERT INTO u_tmboxsub VALUES ('XB1', 'X1', 'K1', 1), ('XB2', 'X1', 'K3', 2), ('XB3', 'X2', 'K1', 2), ('XB4', 'X3', 'K2', 9)", null);
            da.UpdateSell(db, "SL1");
            // The expected lines come from boxes only: K1 shows as A1 with 3 and K3 as B1 with 2,
            // both under L00001, and znums 5 = 3 + 2.
            Assert.Equal("L00001:S1:3,L00001:S2:2|A1:3:L00001,B1:2:L00001|5:620:240:620:310", Lines("u_sell", "SL1"));
        }

        [Fact]
        public void LogisticsAndWaybill()
        {
            da.AddLogisticeItem(db, new { code = "SL1", get_name = "甲", exp_name = "顺丰" });
            // Only get_name is changed; exp_name keeps its earlier value.
            da.EditLogisticeItem(db, new { get_name = "乙" }, new { code = "SL1" });
            Assert.Equal("乙|顺丰", da.GetLogistics(db, "SL1").GetString("get_name") + "|" + da.GetLogistics(db, "SL1").GetString("exp_name"));
            da.delLogistics(db, "SL1");
            Assert.True(da.GetLogistics(db, "SL1").IsEmpty());
            // With a null comment the bill's comment reads 发货 afterwards; the next call shows that
            // a given comment replaces it.
            da.SaveSellBill(db, "YD9", null, "SL1");
            Assert.Equal("YD9|发货", da.getItem(db, "SL1").GetString("bill") + "|" + da.getItem(db, "SL1").GetString("comment"));
            da.SaveSellBill(db, "YD10", "新备注", "SL1");
            Assert.Equal("YD10|新备注", da.getItem(db, "SL1").GetString("bill") + "|" + da.getItem(db, "SL1").GetString("comment"));
        }

        [Fact]
        public void ChkSure()
        {
            DateTime day = new DateTime(2026, 8, 11);
            // The refusals are tested in order: missing bill, no detail lines, an inventory after
            // the date, a locked depot, then a merged pick list; each setup change lets the call
            // pass one more check.
            Refuse("单据不存在，不允许此操作！", () => da.ChkSure(db, "SLX", day, "U1", "审核人", null));
            Refuse("没有单据明细，不允许此操作！", () => da.ChkSure(db, "SL2", day, "U1", "审核人", null));
            // 2026-07-10 is refused for an inventory after it, while 2026-08-11 later gets past
            // that check.
            Refuse("审核日期之后发货地有盘点单审核，不允许此操作！", () => da.ChkSure(db, "SL1", new DateTime(2026, 7, 10), "U1", "审核人", null));
            db.Update("b_depot", new { zmlockdate = new DateTime(2026, 8, 10) }, new { id = "D1" });
            // With D1 locked at 2026-08-10, a check date of 2026-08-09 is refused.
            Refuse("发货地已锁帐，不允许此操作！", () => da.ChkSure(db, "SL1", day.AddDays(-1), "U1", "审核人", null));
            db.Insert("u_selljhcode", new { id = "J1", cz_id = "SL1" });
            Refuse("单据已合并生成捡货单，不允许审核！", () => da.ChkSure(db, "SL1", day, "U1", "审核人", null));

            // Adds style SS2 with a single zero-quantity line SB3; the successful check must
            // remove both, leaving SS1 with SB1 and SB2.
            db.Execute("INSERT INTO u_sellstyle (id, code, style_id) VALUES ('SS2', 'SL1', 'S2'); INSERT INTO u_sellsub (id, code, style_code, clothing_id, nums) VALUES ('SB3', 'SL1', 'SS2', 'K3', 0)", null);
            db.Insert("u_sellpick", new { code = "SL1", states = 0 });
            string log = Path.Combine(AppContext.BaseDirectory, "operation.log");
            // Counts operation.log lines for this check of SL1/FH001 on the check date; the file
            // may already hold lines from earlier runs, so the count is compared before and after
            // the call.
            Func<int> logged = () => File.Exists(log) ? File.ReadAllLines(log).Count(x => x.Contains("\tcheck\tSL1\tFH001\t2026-08-11")) : 0;
            int before = logged();
            da.ChkSure(db, "SL1", day, "U1", "审核人", "审核备注", false);
            Assert.Equal(before + 1, logged());
            Assert.Equal("SS1", string.Join(",", db.Query("select id from u_sellstyle where code='SL1'", null).ConvertAll(x => x["id"])));
            Assert.Equal("SB1,SB2", string.Join(",", db.Query("select id from u_sellsub where code='SL1' order by id", null).ConvertAll(x => x["id"])));
            var bill = da.getItem(db, "SL1");
            // The head gets chk_sure 1, the check date, user id, name and the given comment, and
            // the pick state moves from 0 to 3.
            Assert.Equal("1|2026-08-11 00:00:00|U1|审核人|审核备注", string.Join("|", bill["chk_sure"], bill["chk_date"], bill["chk_zdr_id"], bill["chk_name"], bill["comment"]));
            Assert.Equal(3, db.QueryItem("select states from u_sellpick where code='SL1'", null).GetInt32("states"));
            Refuse("单据已审核，不允许此操作！", () => da.ChkSure(db, "SL1", day, "U1", "审核人", null));
            db.Update("u_sell", new { chk_sure = 0 }, new { id = "SL1" });
            // With chk_sure reset to 0 the call is still refused, now with the message that the
            // bill is already posted.
            Refuse("单据已登帐，不允许此操作！", () => da.ChkSure(db, "SL1", day, "U1", "审核人", null));
        }

        [Fact]
        public void Sure()
        {
            DateTime day = new DateTime(2026, 8, 21);
            // Sure refusals are tested in order: missing bill, not checked, already posted, date
            // before the check date, an inventory after the date, a locked depot, and a closed
            // quota; each setup change moves the call past one more check.
            Refuse("单据不存在，不允许此操作！", () => da.Sure(db, "SLX", day, "U1", "登帐人", null, false));
            Refuse("单据没有审核，不允许此操作！", () => da.Sure(db, "SL1", day, "U1", "登帐人", null, false));
            db.Update("u_sell", new { chk_sure = 1, sure = 1, chk_date = new DateTime(2026, 7, 1) }, new { id = "SL1" });
            Refuse("单据已登帐，不允许此操作！", () => da.Sure(db, "SL1", day, "U1", "登帐人", null, false));
            db.Update("u_sell", new { sure = 0 }, new { id = "SL1" });
            Refuse("登帐日期不能小于审核日期，不允许此操作！", () => da.Sure(db, "SL1", new DateTime(2026, 6, 30), "U1", "登帐人", null, false));
            Refuse("登帐日期之后发货地有盘点单审核，不允许此操作！", () => da.Sure(db, "SL1", new DateTime(2026, 7, 10), "U1", "登帐人", null, false));
            db.Update("b_depot", new { zmlockdate = new DateTime(2026, 8, 20) }, new { id = "D1" });
            Refuse("发货地已锁帐，不允许此操作！", () => da.Sure(db, "SL1", day.AddDays(-1), "U1", "登帐人", null, false));
            db.Update("u_quota", new { ov_sure = 1 }, new { id = "Q1" });
            // With quota Q1 closed (ov_sure 1) the call is refused; it is reopened before the
            // successful path.
            Refuse("参照的配货单已结案，不允许反登账！", () => da.Sure(db, "SL1", day, "U1", "登帐人", null, false));
            db.Update("u_quota", new { ov_sure = 0 }, new { id = "Q1" });

            db.Insert("u_sellpick", new { code = "SL1", states = 3 });
            // A successful call sets sure 1 and chk_sure 2, overwrites chk_date and chk_name with
            // the posting values, and moves the pick state from 3 to 4.
            da.Sure(db, "SL1", day, "U1", "登帐人", "登帐", true);
            var bill = da.getItem(db, "SL1");
            Assert.Equal("2|1|2026-08-21 00:00:00|登帐人", string.Join("|", bill["chk_sure"], bill["sure"], bill["chk_date"], bill["chk_name"]));
            Assert.Equal(4, db.QueryItem("select states from u_sellpick where code='SL1'", null).GetInt32("states"));
            Assert.Equal("2026-12-31|2027-01-31", string.Join("|", db.QueryItem("select nums_enddate, sums_enddate from u_sellstyle where id='SS1'", null).Values));

            // 按单据退货日期计算：登帐日期加天数
            db.Insert("u_sellstyle", new { id = "SS3", code = "SL2", style_id = "S2" });
            // SL2 is marked checked on the posting date so the date checks pass; the expected
            // 2026-09-20 is the posting date 2026-08-21 plus 30 days.
            db.Update("u_sell", new { chk_sure = 1, chk_date = day }, new { id = "SL2" });
            da.Sure(db, "SL2", day, "U1", "登帐人", null, true);
            Assert.Equal("2026-09-20 00:00:00", db.QueryItem("select nums_enddate from u_sellstyle where id='SS3'", null).GetString("nums_enddate"));

            // 其他计算方式：照常登帐，结束日期不变
            db.Update("u_sell", new { sure = 0, selltype = "其他" }, new { id = "SL2" });
            // Resetting sure to 0 permits a second posting, and the preset end date is the value
            // that must survive it.
            db.Update("u_sellstyle", new { nums_enddate = "2026-10-01 00:00:00" }, new { id = "SS3" });
            da.Sure(db, "SL2", day, "U1", "登帐人", null, true);
            Assert.Equal("1|2026-10-01 00:00:00", da.getItem(db, "SL2").GetString("sure") + "|" + db.QueryItem("select nums_enddate from u_sellstyle where id='SS3'", null).GetString("nums_enddate"));
        }
    }
}
