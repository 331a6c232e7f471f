/*
 * Tests DAMovePlan, which lists move plans and creates u_move or u_msell bills from them.
 * GetPageMovePlan returns plans with a type description, both depots and nested SKUs, and a plan
 * drops out of the list once a bill points at it through cz_id. MoveOrMsellBill runs the same
 * create, detail, summary and zero-quantity delete sequence through TestDb.AssertBillFromSub for
 * three combinations of table and plan, one for each delete method. Logistics and Audit cover the
 * logistics record, detail counts, inventory and lock date checks, and writing audit fields onto a
 * bill.
 */
using System;
using Cloud.Public;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    public class MovePlanTests : TestDb
    {
        private readonly DAMovePlan da = new DAMovePlan();

        [Fact]
        public void GetPageMovePlan()
        {
            var pt = da.GetPageMovePlan(db, Page(), P());
            Assert.Equal("YK001,YK002", Col(pt.Data, "code"));
            // d_type is returned as descriptive text; YK001 and YK002 differ in type, and d_type 0
            // with set depot W01 below selects YK001.
            Assert.Equal("同区调拨|W01|S01|移库|A1,A2", string.Join("|", pt.Data[0]["d_type_desc"], pt.Data[0]["set_depotid"], pt.Data[0]["get_depotid"], pt.Data[0]["set_comment"], Col((DbArray)pt.Data[0]["skus"], "clothingid")));
            Assert.Equal("跨区调拨", pt.Data[1]["d_type_desc"]);
            Assert.Equal("YK001", Col(da.GetPageMovePlan(db, Page(), P("d_type", "0", "set_depotid", "W01")).Data, "code"));
            Assert.Equal("YK002", Col(da.GetPageMovePlan(db, Page(), P("get_depotid", "W01", "set_date_begin", "2026-07-02", "crdate_end", "2026-07-03")).Data, "code"));
            Assert.Equal("YK001", Col(da.GetPageMovePlan(db, Page(), P("set_date_end", "2026-07-01", "crdate_begin", "2026-07-01")).Data, "code"));
            // A bill in either u_move or u_msell whose cz_id refers to a plan counts; after bills
            // for MP1 and MP2 the list is empty.
            da.AddMoveOrMsell(db, "u_move", new { id = "M1", cz_id = "MP1" });
            da.AddMoveOrMsell(db, "u_msell", new { id = "M2", cz_id = "MP2" });
            Assert.Empty(da.GetPageMovePlan(db, Page(), P()).Data);
        }

        [Fact]
        public void MoveOrMsellBill()
        {
            var plan = da.getMovePlan(db, "YK001");
            // The plan row adds names and phones of both depots and the receiving address to the
            // plan id.
            Assert.Equal("MP1|总仓|020-1|门店|138|杭州路2号", string.Join("|", plan["id"], plan["set_depot_name"], plan["set_st_phone"], plan["get_depot_name"], plan["get_st_phone"], plan["get_st_add"]));
            // An unknown code yields an empty object rather than null.
            Assert.True(da.getMovePlan(db, "YK003").IsEmpty());
            Assert.True(da.checkMovePlan(db, "MP1"));
            Assert.False(da.checkMovePlan(db, "MPX"));
            Assert.Equal("A1", da.CheckSubValid(db, Sub + " UNION ALL SELECT 'A1', 1").GetString("str_check"));
            Assert.Equal("Q1", da.CheckSubClothingValid(db, Sub + " UNION ALL SELECT 'Q1', 1").GetString("str_check"));

            // Each tuple pairs a table, a new bill id and a plan with one of the three
            // zero-quantity delete methods, so every delete method runs once through the same
            // assertions.
            var bills = new (string Table, string Id, string Plan, Action<string> Delete)[]
            {
                ("u_move", "M1", "MP1", id => da.DeleteMoveOrMsellSubByNumsInZero(db, "u_move", id)),
                ("u_move", "M2", "MP2", id => da.DeleteMoveSubByNumsInZero(db, id)),
                ("u_msell", "M3", "MP1", id => da.DeleteMSellSubByNumsInZero(db, id))
            };
            foreach (var bill in bills)
            {
                // Before insertion no bill in that table refers to the plan; afterwards
                // ExiststMove and getMoveOrMsell both find the bill by cz_id.
                Assert.False(da.ExiststMove(db, bill.Table, new { cz_id = bill.Plan }));
                da.AddMoveOrMsell(db, bill.Table, new { id = bill.Id, code = "YD" + bill.Id, cz_id = bill.Plan, setdepot_id = "D1", depot_id = "D2" });
                Assert.True(da.ExiststMove(db, bill.Table, new { cz_id = bill.Plan }));
                Assert.Equal(bill.Id, da.getMoveOrMsell(db, bill.Table, bill.Plan).GetString("id"));
                AssertBillFromSub(bill.Table, bill.Id, (sub, id) => da.AdddMoveOrMsellStyleSub(db, bill.Table, sub, id), (sub, id) => da.AdddMoveOrMsellSub(db, bill.Table, sub, id),
                    id => da.UpdateMoveOrMsellSummany(db, bill.Table, id), bill.Delete);
            }
            // Once M1 is marked sure, ExiststMove no longer reports a bill for MP1.
            db.Update("u_move", new { sure = 1 }, new { id = "M1" });
            Assert.False(da.ExiststMove(db, "u_move", new { cz_id = "MP1" }));
        }

        [Fact]
        public void Logistics()
        {
            // The logistics row is keyed by the bill code that later calls use for reading and
            // deleting it.
            da.AddLogisticeItem(db, new { code = "M1", get_name = "赵六", exp_name = "顺丰" });
            Assert.Equal("赵六|顺丰", da.GetLogistics(db, "M1").GetString("get_name") + "|" + da.GetLogistics(db, "M1").GetString("exp_name"));
            da.delLogistics(db, "M1");
            Assert.True(da.GetLogistics(db, "M1").IsEmpty());
        }

        [Fact]
        public void Audit()
        {
            da.AddMoveOrMsell(db, "u_move", new { id = "M1", code = "YD1", cz_id = "MP1", setdepot_id = "D1", depot_id = "D2" });
            da.AdddMoveOrMsellStyleSub(db, "u_move", Sub, "M1");
            da.AdddMoveOrMsellSub(db, "u_move", Sub, "M1");
            Assert.Equal("YD1", da.getItem(db, "M1").GetString("code"));
            // Sub produces three lines, including B1 with zero quantity, and all three are
            // counted; an unknown id gives 0.
            Assert.Equal(3, da.getSubCount(db, "M1"));
            Assert.Equal(0, da.getSubCount(db, "M9"));
            // For D1 the result changes between 2026-07-10 18:00 and 2026-07-11, and depot D9
            // gives false even for a very early date.
            Assert.True(da.checkInventory(db, "D1", new DateTime(2026, 7, 10, 18, 0, 0)));
            Assert.False(da.checkInventory(db, "D1", new DateTime(2026, 7, 11)));
            Assert.False(da.checkInventory(db, "D9", new DateTime(1900, 1, 2)));
            // Lock dates come back per depot: 1900-01-02 for D1 and 2026-07-01 for D2.
            Assert.Equal(new DateTime(1900, 1, 2), da.GetdepotLockdate(db, "D1"));
            Assert.Equal(new DateTime(2026, 7, 1), da.GetdepotLockdate(db, "D2"));
            // The anonymous object's fields are written onto the bill with id M1 and read back
            // with getItem.
            da.chkSure(db, "u_move", new { chk_sure = 1, chk_name = "审核人" }, "M1");
            Assert.Equal("1|审核人", da.getItem(db, "M1").GetString("chk_sure") + "|" + da.getItem(db, "M1").GetString("chk_name"));
        }
    }
}
