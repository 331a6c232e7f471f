/*
 * Tests the bill data-access methods of DAStock and DAProcedure against the database supplied by
 * TestDb. Each bill test first checks the lookup methods for depots, plans or suppliers and the
 * invalid-code checks, then adds a bill header. It then checks that the bill-number lookup turns
 * from false to true. Finally it hands the style-detail insert, detail insert, summary update and
 * zero-quantity delete to AssertBillFromSub. ProcedureTests also checks the filters on the
 * in-depot and out-depot plan pages, and checks that a bill whose cz_id points at a plan takes
 * that plan off the page.
 */
using System;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    public class InventoryBillTests : TestDb
    {
        private readonly DAStock da = new DAStock();

        [Fact]
        public void InventoryBill()
        {
            // DAStock accepts depot code S01 (id D2), while DAProcedure's CheckDepotExists in
            // IndepotBill returns nothing for the same code.
            Assert.Equal("D2", da.CheckDepotExists(db, "S01").GetString("id"));
            Assert.True(da.CheckDepotExists(db, "NONE").IsEmpty());
            // Sub on its own reports nothing; appending rows B1 and A1, each with a count of 1,
            // reports them comma-joined and sorted as A1,B1, although B1 was appended first.
            Assert.Equal("", da.CheckSubValid(db, Sub).GetString("str_check"));
            Assert.Equal("A1,B1", da.CheckSubValid(db, Sub + " UNION ALL SELECT 'B1', 1 UNION ALL SELECT 'A1', 1").GetString("str_check"));
            // Codes Q1 and Q2 appended to Sub come back in str_check, while Sub alone gives an
            // empty string.
            Assert.Equal("", da.CheckSubClothingValid(db, Sub).GetString("str_check"));
            Assert.Equal("Q1,Q2", da.CheckSubClothingValid(db, Sub + " UNION ALL SELECT 'Q1', 1 UNION ALL SELECT 'Q2', 1").GetString("str_check"));

            Assert.False(da.ExistsInventoryBill(db, new { bill = "WMS1" }));
            da.AddInventory(db, new { id = "I1", code = "PD001", bill = "WMS1", depot_id = "D1", set_date = new DateTime(2026, 5, 1) });
            Assert.True(da.ExistsInventoryBill(db, new { bill = "WMS1" }));
            // The inventory bill uses DeleteInDepotSubByNumsInZero, the same zero-quantity delete
            // that IndepotBill uses for in-depot bills.
            AssertBillFromSub("u_inventory", "I1", (sub, id) => da.AddInventoryStyleSub(db, sub, id), (sub, id) => da.AddInventorySub(db, sub, id),
                id => da.UpdateInventorySummany(db, id), id => da.DeleteInDepotSubByNumsInZero(db, id));
        }
    }

    public class ProcedureTests : TestDb
    {
        private readonly DAProcedure da = new DAProcedure();

        [Fact]
        public void GetPageIndepotplan()
        {
            var pt = da.GetPageIndepotplan(db, Page(), P());
            Assert.Equal("RP001,RP002", Col(pt.Data, "code"));
            // set_date comes back as the date alone, and skus on each plan row holds a nested
            // DbArray of barcode rows.
            Assert.Equal("W01|SUP01|3|备注|2026-05-01", string.Join("|", pt.Data[0]["depotid"], pt.Data[0]["supplierid"], pt.Data[0]["znums"], pt.Data[0]["comment"], pt.Data[0]["set_date"]));
            Assert.Equal("A1,A2", Col((Cloud.Public.DbArray)pt.Data[0]["skus"], "clothingid"));
            // Each filter narrows the list: set_date_begin 2026-05-02 leaves only RP002, and
            // crdate_end at the last second of 2026-05-01 leaves only RP001.
            Assert.Equal("RP002", Col(da.GetPageIndepotplan(db, Page(), P("set_date_begin", "2026-05-02")).Data, "code"));
            Assert.Equal("RP001", Col(da.GetPageIndepotplan(db, Page(), P("crdate_end", "2026-05-01 23:59:59")).Data, "code"));
            Assert.Equal("RP002", Col(da.GetPageIndepotplan(db, Page(), P("supplierid", "SUP02", "depotid", "W01")).Data, "code"));
            // IP1 is the id of plan RP001 (see IndepotBill), so once an in-depot bill refers to
            // it, only RP002 stays on the page.
            da.AddIndepot(db, new { id = "N1", code = "RK001", cz_id = "IP1" });
            Assert.Equal("RP002", Col(da.GetPageIndepotplan(db, Page(), P()).Data, "code"));
        }

        [Fact]
        public void GetPageOutdepotplan()
        {
            var pt = da.GetPageOutdepotplan(db, Page(), P());
            Assert.Equal("RP001,RP002", Col(pt.Data, "code"));
            Assert.Equal("B1", Col((Cloud.Public.DbArray)pt.Data[1]["skus"], "clothingid"));
            Assert.Equal("RP002", Col(da.GetPageOutdepotplan(db, Page(), P("crdate_begin", "2026-05-02", "set_date_end", "2026-05-03")).Data, "code"));
            Assert.Equal("RP001", Col(da.GetPageOutdepotplan(db, Page(), P("crdate_end", "2026-05-01 23:59:59", "supplierid", "SUP01")).Data, "code"));
            // IP2 is the id of plan RP002 (see OutdepotBill), so after this bill only RP001 is
            // left for depot W01.
            da.AddOutdepot(db, new { id = "N1", code = "CK001", cz_id = "IP2" });
            Assert.Equal("RP001", Col(da.GetPageOutdepotplan(db, Page(), P("depotid", "W01")).Data, "code"));
        }

        [Fact]
        public void IndepotBill()
        {
            Assert.Equal("D1", da.CheckDepotExists(db, "W01").GetString("id"));
            Assert.True(da.CheckDepotExists(db, "S01").IsEmpty());
            var plan = da.CheckInDepotPlanByCodeExists(db, "RP001");
            // The plan lookup supplies the id, total quantity 3 and supplier P1 that the bill
            // header below reuses as cz_id and supplier_id.
            Assert.Equal("IP1|3|P1", plan.GetString("id") + "|" + plan.GetInt32("znums") + "|" + plan.GetString("supplier_id"));
            Assert.True(da.CheckInDepotPlanByCodeExists(db, "RP003").IsEmpty());
            Assert.Equal("A1", da.CheckSubValid(db, Sub + " UNION ALL SELECT 'A1', 1").GetString("str_check"));
            Assert.Equal("Q1", da.CheckSubClothingValid(db, Sub + " UNION ALL SELECT 'Q1', 1").GetString("str_check"));

            Assert.False(da.ExistsInDepotBill(db, new { bill = "WMS1" }));
            da.AddIndepot(db, new { id = "N1", code = "RK001", bill = "WMS1", cz_id = "IP1", depot_id = "D1", supplier_id = "P1" });
            Assert.True(da.ExistsInDepotBill(db, new { bill = "WMS1" }));
            AssertBillFromSub("u_indepot", "N1", (sub, id) => da.AddIndepotStyleSub(db, sub, id), (sub, id) => da.AddIndepotSub(db, sub, id),
                id => da.UpdateInDepotSummany(db, id), id => da.DeleteInDepotSubByNumsInZero(db, id));
            // chkSure writes the given fields to the row with id N1 in the named table; chk_date
            // reads back as text to the second, the form in which DbFactory stores dates.
            da.chkSure(db, "u_indepot", new { chk_sure = 1, chk_date = new DateTime(2026, 5, 2), chk_name = "审核人" }, "N1");
            var bill = db.QueryItem("select * from u_indepot where id='N1'", null);
            Assert.Equal("1|2026-05-02 00:00:00|审核人", bill.GetString("chk_sure") + "|" + bill.GetString("chk_date") + "|" + bill.GetString("chk_name"));
        }

        [Fact]
        public void OutdepotBill()
        {
            Assert.Equal("IP2", da.CheckOutDepotPlanByCodeExists(db, "RP002").GetString("id"));
            Assert.True(da.CheckOutDepotPlanByCodeExists(db, "RP004").IsEmpty());
            Assert.Equal("P1", da.CheckSupplierExists(db, "SUP01").GetString("id"));
            Assert.True(da.CheckSupplierExists(db, "SUP03").IsEmpty());
            // Supplier codes "0" and "" both resolve to P2, the supplier the out-depot bill below
            // uses.
            Assert.Equal("P2", da.CheckSupplierExists(db, "0").GetString("id"));
            Assert.Equal("P2", da.CheckSupplierExists(db, "").GetString("id"));

            Assert.False(da.ExistsOutDepotBill(db, new { bill = "WMS2" }));
            da.AddOutdepot(db, new { id = "O1", code = "CK001", bill = "WMS2", cz_id = "IP2", depot_id = "D1", supplier_id = "P2" });
            Assert.True(da.ExistsOutDepotBill(db, new { bill = "WMS2" }));
            AssertBillFromSub("u_outdepot", "O1", (sub, id) => da.AddOutdepotStyleSub(db, sub, id), (sub, id) => da.AddOutdepotSub(db, sub, id),
                id => da.UpdateOutDepotSummany(db, id), id => da.DeleteOutDepotSubByNumsInZero(db, id));
        }
    }
}
