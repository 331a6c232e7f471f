/*
 * Exercises DADepotForms against the seeded in-memory database: paging outbound transfer bills
 * with depot and date filters, looking up a bill and its lines for scanning, recording scan rows
 * in u_tmtake, saving a waybill number, and building a difference sell bill from scan totals. Each
 * fact starts from a fresh copy of the data through TestDb, so rows inserted in one test do not
 * reach another. In DifferenceBill the table name returned by InsertcyTemptable is passed to the
 * style, line and summary inserts, in that order.
 */
using System;
using Cloud.Public;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    public class DepotFormsTests : TestDb
    {
        private readonly DADepotForms da = new DADepotForms();

        [Fact]
        public void GetPageOutindent()
        {
            // Filtering on both depots keeps DB001 and DB004; only the first row is expected to
            // carry a nested skus array, and the second has no skus key at all.
            var pt = da.GetPageOutindent(db, Page(), P("set_depotid", "S01", "get_depotid", "W01"));
            Assert.Equal("DB001,DB004", Col(pt.Data, "code"));
            Assert.Equal("S01|W01|调拨|A1,A2", string.Join("|", pt.Data[0]["set_depotid"], pt.Data[0]["get_depotid"], pt.Data[0]["set_comment"], Col((DbArray)pt.Data[0]["skus"], "clothingid")));
            Assert.False(pt.Data[1].ContainsKey("skus"));
            // A begin filter on set date combines with an end filter on creation date: the
            // 2026-06-02 to 2026-06-05 window drops DB001, while the opposite pairing on the next
            // line keeps only DB001.
            Assert.Equal("DB004", Col(da.GetPageOutindent(db, Page(), P("set_date_begin", "2026-06-02", "crdate_end", "2026-06-05")).Data, "code"));
            Assert.Equal("DB001", Col(da.GetPageOutindent(db, Page(), P("set_date_end", "2026-06-03", "crdate_begin", "2026-06-01")).Data, "code"));
        }

        [Fact]
        public void ScanRecords()
        {
            Assert.Equal("OI1", da.getczid(db, "DB001").GetString("id"));
            var sub = da.getoutindentsub(db, "OI1");
            Assert.Equal("A1,A2", Col(sub, "clothingid"));
            Assert.Equal("OS1", sub[0].GetString("id"));
            Assert.Equal("K1", da.getclothingid(db, "A1").GetString("clothing_id"));
            // The check returns a single row whose str_check names the clothingid found; appending
            // a second A1 row makes A1 the value. Q1, the value the clothing check reports, is the
            // same id that later inserts no scan row.
            Assert.Equal("A1", da.CheckSubValid(db, Sub + " UNION ALL SELECT 'A1', 1").GetString("str_check"));
            Assert.Equal("Q1", da.CheckSubClothingValid(db, Sub + " UNION ALL SELECT 'Q1', 1").GetString("str_check"));

            Assert.False(da.ExistsItem(db, "OI1", "A1"));
            // inserttmtake returns the affected row count: 1 for A1 and 0 for Q1, so an unmatched
            // clothingid is skipped without an exception.
            Assert.Equal(1, da.inserttmtake(db, new { id = "T1", code = "OI1", nums = 1, d_nums = 1, update_date = DateTime.Now, update_name = "扫描", clothingid = "A1" }));
            Assert.Equal(0, da.inserttmtake(db, new { id = "T2", code = "OI1", nums = 1, d_nums = 1, update_date = DateTime.Now, update_name = "扫描", clothingid = "Q1" }));
            Assert.True(da.ExistsItem(db, "OI1", "A1"));
            // The quantity is passed as a string, and the row is matched by clothing_id K1 (the id
            // looked up for A1 above) within bill OI1; the check reads nums and update_name back
            // from row T1.
            da.edittmtake(db, new DbObject { { "quantity", "3" }, { "user_name", "改" }, { "clothing_id", "K1" } }, "OI1");
            Assert.Equal("3|改", string.Join("|", db.QueryItem("select nums, update_name from u_tmtake where id='T1'", null).Values));
        }

        [Fact]
        public void SaveOutindentBill()
        {
            da.SaveOutindentBill(db, "u_outindent", "备注2", "YD001", "OI1");
            var bill = da.getBill(db, "OI1");
            Assert.Equal("YD001|备注2", bill.GetString("bill") + "|" + bill.GetString("comment"));
        }

        [Fact]
        public void DifferenceBill()
        {
            // Scan totals per clothing are K1 3, K2 1 and K3 2; the expected difference rows list
            // no K1, K2 with 1 and j_cost 40, and K3 with -2 and j_cost 0.
            db.Execute("INSERT INTO u_tmtake (id, code, clothing_id, d_nums) VALUES ('T1', 'OI1', 'K1', 3), ('T2', 'OI1', 'K2', 1), ('T3', 'OI1', 'K3', 2)", null);
            Assert.False(da.existsOutindetnsetcy(db, "OI1"));
            string table = da.InsertcyTemptable(db, "OI1");
            Assert.True(da.existsCy(db, table));
            Assert.Equal("K2:1:40,K3:-2:0", string.Join(",", db.Query("select * from " + table + " order by clothing_id", null).ConvertAll(x => x["clothing_id"] + ":" + x["cynums"] + ":" + x["j_cost"])));

            // A u_sell row whose cybill_id is OI1 is what turns existsOutindetnsetcy from false to
            // true.
            db.Insert("u_sell", new { id = "SELL1", code = "FH001", cybill_id = "OI1" });
            Assert.True(da.existsOutindetnsetcy(db, "OI1"));
            da.insertOutsetStyle(db, table, "SELL1");
            da.insertOutsetSub(db, table, "SELL1");
            da.updateOutsetSummanry(db, "SELL1");
            // Both difference rows end up under box L00001, and the head's znums is -1, the sum of
            // 1 and -2.
            Assert.Equal("L00001:S1:1,L00001:S2:-2|A2:1:L00001,B1:-2:L00001|-1:90:40:100:50", Lines("u_sell", "SELL1"));
            // No scan rows are inserted for OI2 here, so its difference table is expected to be
            // empty.
            Assert.False(da.existsCy(db, da.InsertcyTemptable(db, "OI2")));
        }
    }
}
