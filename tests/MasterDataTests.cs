/*
 * Covers the DAHelp parameter checks and the paged master-data and stock queries of DAStyle and
 * DAStock. HelpTests needs no database and only compares exception messages, so each expected
 * string must match exactly, including whether it ends in an exclamation mark. The other classes
 * inherit TestDb and read the seeded styles, SKUs, colors, sizes and stock. Paging is checked by
 * asking for small pages and comparing RecordCount, which stays the full match count, with the
 * rows returned for each page.
 */
using System;
using System.Collections.Generic;
using Cloud.Public;
using Xunit;

namespace BRARINO.WmsIntf.DataAccess.Tests
{
    public class HelpTests
    {
        [Fact]
        public void CheckDbObjectContainsKey()
        {
            DAHelp.CheckDbObjectContainsKey(new DbObject { { "a", "1" }, { "b", 2 } }, new[] { "a", "b" });
            // The failures are checked in order: empty object, missing key, then blank value; the
            // blank case uses a single space, so a whitespace-only value counts as empty.
            Assert.Equal("参数列表不能为空!", Assert.Throws<Exception>(() => DAHelp.CheckDbObjectContainsKey(new DbObject(), new[] { "a" })).Message);
            Assert.Equal("参数b为必填项!", Assert.Throws<Exception>(() => DAHelp.CheckDbObjectContainsKey(new DbObject { { "a", "1" } }, new[] { "a", "b" })).Message);
            Assert.Equal("参数a的值不能为空!", Assert.Throws<Exception>(() => DAHelp.CheckDbObjectContainsKey(new DbObject { { "a", " " } }, new[] { "a" })).Message);
        }

        [Fact]
        public void CheckContainsKey()
        {
            // c has an empty value; the first call passes only the first element, so c is not
            // checked there.
            var list = new List<CloudParameter> { new CloudParameter { Key = "a", Value = "1" }, new CloudParameter { Key = "c", Value = "" } };
            DAHelp.CheckContainsKey(list.GetRange(0, 1), new[] { "a" });
            Assert.Equal("参数列表不能为空!", Assert.Throws<Exception>(() => DAHelp.CheckContainsKey(new List<CloudParameter>(), new[] { "a" })).Message);
            // Only the empty-list message ends with an exclamation mark here, unlike the object
            // variant above.
            Assert.Equal("参数b为必填项", Assert.Throws<Exception>(() => DAHelp.CheckContainsKey(list, new[] { "a", "b" })).Message);
            // 不在必填列表里的参数也不能为空
            Assert.Equal("参数c的值不能为空", Assert.Throws<Exception>(() => DAHelp.CheckContainsKey(list, new[] { "a" })).Message);
        }

        [Fact]
        public void CheckContainsPram()
        {
            var ok = new DbObject { { "a", "1" }, { "b", "2" } };
            DAHelp.CheckContainsPram(new DbArray { ok }, new[] { "a", "b" });
            Assert.Equal("参数列表不能为空!", Assert.Throws<Exception>(() => DAHelp.CheckContainsPram(new DbArray(), new[] { "a" })).Message);
            // Every element is checked: the first object passes, and the second one, which lacks
            // b, raises.
            Assert.Equal("参数b为必填项", Assert.Throws<Exception>(() => DAHelp.CheckContainsPram(new DbArray { ok, new DbObject { { "a", "1" } } }, new[] { "a", "b" })).Message);
            // A null value counts as empty, just as a blank string does.
            Assert.Equal("参数a的值不能为空", Assert.Throws<Exception>(() => DAHelp.CheckContainsPram(new DbArray { new DbObject { { "a", null } } }, new[] { "a" })).Message);
        }
    }

    public class StyleTests : TestDb
    {
        private readonly DAStyle da = new DAStyle();

        [Fact]
        public void SelStyList()
        {
            // Page(1, 1) asks for one row per page; RecordCount still reports 2, the total of both
            // styles.
            var pt = da.SelStyList(db, Page(1, 1), P());
            Assert.Equal(2, pt.RecordCount);
            Assert.Equal("ST001", Col(pt.Data, "styleid"));
            // Besides the style's own price, creation time and tsp, each row carries the code and
            // name of its brand.
            Assert.Equal("BR01|品牌一|100|2026-01-01 08:00:00|10", string.Join("|", pt.Data[0]["brand_code"], pt.Data[0]["brand_name"], pt.Data[0]["x_price"], pt.Data[0]["crdate"], pt.Data[0]["tsp"]));
            Assert.Equal("ST002", Col(da.SelStyList(db, Page(2, 1), P()).Data, "styleid"));
            // ST002's helpid is expected as an empty string rather than null.
            Assert.Equal("", da.SelStyList(db, Page(), P("styleid", "ST002")).Data[0]["helpid"]);
            // ST001's tsp is 10 (see the row above), so tsp 15 leaves only ST002, while tsp 0
            // keeps both.
            Assert.Equal("ST002", Col(da.SelStyList(db, Page(), P("tsp", "15")).Data, "styleid"));
            Assert.Equal("ST001,ST002", Col(da.SelStyList(db, Page(), P("tsp", "0")).Data, "styleid"));
        }

        [Fact]
        public void SelSkuList()
        {
            // Three SKUs over pages of two: A1 and A2 on page 1, with B1 checked on page 2 below.
            var pt = da.SelSkuList(db, Page(1, 2), P());
            Assert.Equal(3, pt.RecordCount);
            Assert.Equal("A1,A2", Col(pt.Data, "clothingid"));
            Assert.Equal("红|小|2026-03-01 08:00:00|11", string.Join("|", pt.Data[0]["colorname"], pt.Data[0]["sizename"], pt.Data[0]["update_date"], pt.Data[0]["tsp"]));
            Assert.Equal("B1", Col(da.SelSkuList(db, Page(2, 2), P()).Data, "clothingid"));
            Assert.Equal("B1", Col(da.SelSkuList(db, Page(), P("styleid", "ST002")).Data, "clothingid"));
            // 没有修改日期时按建档日期
            Assert.Equal("B1", Col(da.SelSkuList(db, Page(), P("update_date_begin", "2026-01-15", "update_date_end", "2026-02-28")).Data, "clothingid"));
        }

        [Fact]
        public void ColorAndSizeInfoByPage()
        {
            Assert.Equal("01,02", Col(da.ColorInfoByPage(db, Page(), P()).Data, "colorid"));
            // With tsp 10 only color 02 remains out of 01 and 02.
            Assert.Equal("02", Col(da.ColorInfoByPage(db, Page(), P("tsp", "10")).Data, "colorid"));
            // Page 2 of size 1 yields the second size, S, while RecordCount still counts both
            // sizes.
            var sizes = da.SizeInfoByPage(db, Page(2, 1), P());
            Assert.Equal(2, sizes.RecordCount);
            Assert.Equal("S", Col(sizes.Data, "sizeid"));
            Assert.Equal("M", Col(da.SizeInfoByPage(db, Page(), P("tsp", "10")).Data, "sizeid"));
        }
    }

    public class StockQueryTests : TestDb
    {
        private readonly DAStock da = new DAStock();

        [Fact]
        public void Query()
        {
            // Three stock rows are sorted by depot and then by SKU; page 1 of size 2 holds S01:A1
            // and W01:A1, and page 2 holds W01:A2.
            var pt = da.query(db, Page(1, 2), P());
            Assert.Equal(3, pt.RecordCount);
            Assert.Equal("S01:A1:7:0,W01:A1:8:1", string.Join(",", pt.Data.ConvertAll(x => x["depotid"] + ":" + x["clothingid"] + ":" + x["k_num"] + ":" + x["p_num"])));
            Assert.Equal("A1", Col(da.query(db, Page(), P("depotid", "S01")).Data, "clothingid"));
            Assert.Equal("W01:A2", string.Join(",", da.query(db, Page(2, 2), P()).Data.ConvertAll(x => x["depotid"] + ":" + x["clothingid"])));
            Assert.Equal("S01,W01", Col(da.query(db, Page(), P("clothingid", "A1")).Data, "depotid"));
            // ST002 has no stock rows, so the query returns an empty page instead of failing.
            Assert.Empty(da.query(db, Page(), P("styleid", "ST002")).Data);
        }

        [Fact]
        public void DepotSkuStockByOne()
        {
            // Returns a plain list without paging; styleid ST001 expands to SKUs A1 and A2 across
            // both depots.
            var rows = da.DepotSkuStockByOne(db, P("styleid", "ST001"));
            Assert.Equal("S01:A1:7,W01:A1:8,W01:A2:2", string.Join(",", rows.ConvertAll(x => x["depotid"] + ":" + x["clothingid"] + ":" + x["k_num"])));
            // Combining depot and clothing filters narrows the result to one row.
            Assert.Single(da.DepotSkuStockByOne(db, P("depotid", "W01", "clothingid", "A2")));
        }
    }
}
