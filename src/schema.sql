-- WMS 接口用到的表和视图（SQLite 上运行的最简形式，列名与 SQL 一致）
-- 视图的基表在代码中出现时建为基表上的视图，否则以同列的表代替

-- 基础资料
CREATE TABLE b_looksub (id TEXT PRIMARY KEY, lookid TEXT, name TEXT);
CREATE TABLE b_style (id TEXT PRIMARY KEY, styleid TEXT, s_name TEXT, helpid TEXT, brand_id TEXT, st_year TEXT, st_month TEXT,
    j_price REAL, x_price REAL, j_cost REAL, cr_date TEXT, update_date TEXT, states INTEGER, updatetime INTEGER);
CREATE VIEW view_b_style AS SELECT * FROM b_style;
CREATE TABLE b_color (id TEXT PRIMARY KEY, colorid TEXT, colorname TEXT, states INTEGER, updatetime INTEGER);
CREATE TABLE b_size (id TEXT PRIMARY KEY, sizeid TEXT, sizename TEXT, states INTEGER, updatetime INTEGER);
CREATE TABLE b_clothing (id TEXT PRIMARY KEY, clothingid TEXT, style_id TEXT, styleid TEXT, color_id TEXT, colorid TEXT, size_id TEXT, sizeid TEXT,
    j_cost REAL, j_price REAL, x_price REAL, updatetime INTEGER);
CREATE VIEW view_b_clothing AS SELECT * FROM b_clothing;
CREATE TABLE b_depot (id TEXT PRIMARY KEY, depotid TEXT, s_name TEXT, d_type INTEGER, parentid TEXT, wms_depot_set INTEGER, zmlockdate TEXT,
    st_province TEXT, st_lx_name TEXT, st_phone TEXT, st_tel TEXT, st_add TEXT, st_fax TEXT, st_number TEXT);
CREATE VIEW view_b_depot AS SELECT * FROM b_depot;
CREATE TABLE view_b_stock (depot_id TEXT, clothing_id TEXT, k_num INTEGER, p_num INTEGER);
CREATE TABLE view_b_supplier (id TEXT PRIMARY KEY, supplierid TEXT, s_name TEXT, states INTEGER, cr_date TEXT);

-- 盘点单
CREATE TABLE u_inventory (id TEXT PRIMARY KEY, code TEXT, bill TEXT, depot_id TEXT, set_date TEXT, d_type INTEGER, cr_date TEXT, cr_name TEXT,
    chk_sure INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, comment TEXT, znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE VIEW view_u_inventory AS SELECT * FROM u_inventory;
CREATE TABLE u_inventorystyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_inventorysub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);

-- 入库计划单、入库单
CREATE TABLE view_u_indepotplan (id TEXT PRIMARY KEY, code TEXT, set_date TEXT, crdate TEXT, cr_name TEXT, selltype TEXT, salestype TEXT,
    depot_id TEXT, supplier_id TEXT, znums INTEGER, comment TEXT, sure INTEGER);
CREATE TABLE view_u_indepotplansub (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER);
CREATE TABLE u_indepot (id TEXT PRIMARY KEY, code TEXT, bill TEXT, cz_id TEXT, depot_id TEXT, supplier_id TEXT, set_date TEXT, crdate TEXT, cr_name TEXT,
    chk_sure INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, chk_date TEXT, chk_name TEXT, comment TEXT,
    znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE VIEW view_u_indepot AS SELECT * FROM u_indepot;
CREATE TABLE u_indepotstyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_indepotsub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);

-- 出库计划单、出库单
CREATE TABLE view_u_outdepotplan (id TEXT PRIMARY KEY, code TEXT, set_date TEXT, crdate TEXT, cr_name TEXT, selltype TEXT, salestype TEXT,
    depot_id TEXT, supplier_id TEXT, znums INTEGER, comment TEXT, sure INTEGER);
CREATE TABLE view_u_outdepotplansub (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER);
CREATE TABLE u_outdepot (id TEXT PRIMARY KEY, code TEXT, bill TEXT, cz_id TEXT, depot_id TEXT, supplier_id TEXT, set_date TEXT, crdate TEXT, cr_name TEXT,
    chk_sure INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, chk_date TEXT, chk_name TEXT, comment TEXT,
    znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE VIEW view_u_outdepot AS SELECT * FROM u_outdepot;
CREATE TABLE u_outdepotstyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_outdepotsub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);

-- 调出单、扫描记录
CREATE TABLE u_outindent (id TEXT PRIMARY KEY, code TEXT, bill TEXT, set_date TEXT, crdate TEXT, cr_name TEXT, selltype TEXT, salestype TEXT,
    setdepot_id TEXT, depot_id TEXT, znums INTEGER, comment TEXT, sure INTEGER DEFAULT 0, states INTEGER DEFAULT 0);
CREATE VIEW view_u_outindent AS SELECT * FROM u_outindent;
CREATE TABLE u_outindentsub (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    s_price REAL, discount REAL);
CREATE VIEW view_u_outindentsub AS SELECT * FROM u_outindentsub;
CREATE TABLE u_tmtake (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER, d_nums INTEGER, update_date TEXT, update_name TEXT);

-- 发货单
CREATE TABLE u_sell (id TEXT PRIMARY KEY, code TEXT, bill TEXT, cz_id TEXT, cybill_id TEXT, set_date TEXT, crdate TEXT, cr_name TEXT,
    selltype TEXT, salestype TEXT, setdepot_id TEXT, depot_id TEXT, d_type INTEGER, bypick INTEGER, byselljh INTEGER, states INTEGER DEFAULT 0,
    chk_sure INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, chk_date TEXT, chk_zdr_id TEXT, chk_name TEXT, comment TEXT,
    znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE TABLE u_sellstyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, nums_enddate TEXT, sums_enddate TEXT);
CREATE TABLE u_sellsub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL);

-- 移库计划、移库单、移库发货单、物流
CREATE TABLE u_moveplan (id TEXT PRIMARY KEY, code TEXT, d_type INTEGER, set_date TEXT, crdate TEXT, cr_name TEXT, selltype TEXT, salestype TEXT,
    setdepot_id TEXT, depot_id TEXT, znums INTEGER, comment TEXT, sure INTEGER DEFAULT 0, states INTEGER DEFAULT 0, ov_sure INTEGER DEFAULT 0);
CREATE VIEW view_u_moveplan AS SELECT * FROM u_moveplan;
CREATE TABLE view_u_moveplansub (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER);
CREATE TABLE u_move (id TEXT PRIMARY KEY, code TEXT, cz_id TEXT, setdepot_id TEXT, depot_id TEXT, set_date TEXT, comment TEXT,
    chk_user INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, states INTEGER DEFAULT 0, chk_sure INTEGER DEFAULT 0, chk_date TEXT, chk_name TEXT,
    znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE VIEW view_u_move AS SELECT * FROM u_move;
CREATE TABLE u_movestyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_movesub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_msell (id TEXT PRIMARY KEY, code TEXT, cz_id TEXT, setdepot_id TEXT, depot_id TEXT, set_date TEXT, comment TEXT,
    chk_user INTEGER DEFAULT 0, sure INTEGER DEFAULT 0, states INTEGER DEFAULT 0, chk_sure INTEGER DEFAULT 0, chk_date TEXT, chk_name TEXT,
    znums INTEGER, spsums REAL, jcsums REAL, xpsums REAL, jpsums REAL);
CREATE VIEW view_u_msell AS SELECT * FROM u_msell;
CREATE TABLE u_msellstyle (id TEXT PRIMARY KEY, code TEXT, boxid TEXT, style_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_msellsub (id TEXT PRIMARY KEY, code TEXT, style_code TEXT, clothing_id TEXT, nums INTEGER, j_cost REAL, j_price REAL, x_price REAL,
    discount REAL, s_price REAL, comment TEXT);
CREATE TABLE u_logistics (code TEXT PRIMARY KEY, set_name TEXT, set_province TEXT, set_phone TEXT, set_mobile TEXT, set_address TEXT,
    get_name TEXT, get_province TEXT, get_phone TEXT, get_mobile TEXT, get_address TEXT, exp_name TEXT, comment TEXT);
CREATE VIEW view_u_sell AS SELECT * FROM u_sell;
CREATE VIEW view_u_sellsub AS SELECT * FROM u_sellsub;
CREATE TABLE u_sellpick (code TEXT PRIMARY KEY, states INTEGER, prn_count INTEGER, box_nums INTEGER, box_count INTEGER,
    tz_name TEXT, tz_date TEXT, take_name TEXT, take_date TEXT);
CREATE TABLE u_selljhcode (id TEXT PRIMARY KEY, cz_id TEXT);

-- 装箱单、配货单
CREATE TABLE u_tmbox (id TEXT PRIMARY KEY, code TEXT, cz_id TEXT, dtype INTEGER, znums INTEGER);
CREATE VIEW view_u_tmbox AS SELECT * FROM u_tmbox;
CREATE TABLE u_tmboxsub (id TEXT PRIMARY KEY, code TEXT, clothing_id TEXT, nums INTEGER);
CREATE TABLE view_tmbox_parent_form (id TEXT, dtype INTEGER, chk_sure INTEGER);
CREATE TABLE u_quota (id TEXT PRIMARY KEY, code TEXT, ov_sure INTEGER DEFAULT 0);
CREATE VIEW view_u_quota AS SELECT * FROM u_quota;

-- 客户与退货期限
CREATE TABLE B_MERCHANT (id TEXT PRIMARY KEY, merchantid TEXT, s_name TEXT, by_back_control INTEGER, back_control_type TEXT);
CREATE TABLE c_myn_oc_type (fh_typename TEXT, calc_name TEXT);
CREATE TABLE c_myn_oc_s_mchstyle (fh_typename TEXT, salestype TEXT, merchant_id TEXT, style_id TEXT, nums_enddate TEXT, sums_enddate TEXT);
CREATE TABLE c_myn_oc_s_mch (fh_typename TEXT, salestype TEXT, merchant_id TEXT, [DAYS] INTEGER);
