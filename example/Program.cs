// 示例：在新的 SQLite 库上建表，录入几条款式、条码和库存，再用 DAStyle 和 DAStock 查询
using System;
using System.IO;
using BRARINO.WmsIntf.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;

using DbFactory db = new DbFactory("Data Source=:memory:");
// The database lives in memory on DbFactory's single open connection, so the using declaration
// keeps it alive until the program ends; schema.sql is run as one text, which DbFactory splits
// into statements before running them.
db.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), null);

// The rows reference each other by id: style S1 points to brand B1, barcode K1 ties S1 to colour
// C1 and size Z1, and the stock row ties depot D1 to K1.
db.Insert("b_looksub", new { id = "B1", lookid = "BR01", name = "品牌一" });
db.Insert("b_style", new { id = "S1", styleid = "ST001", s_name = "衬衫", brand_id = "B1", j_price = 50, x_price = 100, j_cost = 40, cr_date = DateTime.Now, states = 1, updatetime = 1 });
db.Insert("b_color", new { id = "C1", colorid = "01", colorname = "红", states = 1, updatetime = 1 });
db.Insert("b_size", new { id = "Z1", sizeid = "S", sizename = "小", states = 1, updatetime = 1 });
db.Insert("b_clothing", new { id = "K1", clothingid = "ST00101S", style_id = "S1", styleid = "ST001", color_id = "C1", colorid = "01", size_id = "Z1", sizeid = "S", updatetime = 1 });
db.Insert("b_depot", new { id = "D1", depotid = "W01", s_name = "总仓", wms_depot_set = 1 });
db.Insert("view_b_stock", new { depot_id = "D1", clothing_id = "K1", k_num = 12, p_num = 2 });

// A fresh DbPageTable carries page 1 and 20 rows per page by default.
DbPageTable styles = new DAStyle().SelStyList(db, new DbPageTable(), new DbObject());
Console.WriteLine("款式 " + styles.RecordCount + " 条: " + JsonHelper.ModelToJson(styles.Data));
// W01 is the depot code of D1, so this request asks for the stock row inserted above.
DbPageTable stock = new DAStock().query(db, new DbPageTable(), new DbObject { { "depotid", "W01" } });
Console.WriteLine("库存 " + stock.RecordCount + " 条: " + JsonHelper.ModelToJson(stock.Data));
