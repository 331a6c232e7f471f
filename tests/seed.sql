-- 测试数据：品牌、款式（S3 停用）、颜色、尺码、条码、仓库（D1 为 WMS 仓）、库存
INSERT INTO b_looksub VALUES ('B1', 'BR01', '品牌一');
INSERT INTO b_style VALUES ('S1', 'ST001', '衬衫', 'CS', 'B1', '2026', '01', 50, 100, 40, '2026-01-01 08:00:00', '2026-03-01 08:00:00', 1, 10),
    ('S2', 'ST002', '长裤', NULL, 'B1', '2026', '02', 80, 160, 60, '2026-02-01 08:00:00', NULL, 1, 20),
    ('S3', 'ST003', '停用', 'TY', 'B1', '2025', '12', 10, 20, 5, '2025-12-01 08:00:00', NULL, 0, 30);
INSERT INTO b_color VALUES ('C1', '01', '红', 1, 5), ('C2', '02', '蓝', 1, 15), ('C3', '03', '旧', 0, 25);
INSERT INTO b_size VALUES ('Z1', 'S', '小', 1, 5), ('Z2', 'M', '中', 1, 15), ('Z3', 'XL', '旧', 0, 25);
INSERT INTO b_clothing VALUES ('K1', 'A1', 'S1', 'ST001', 'C1', '01', 'Z1', 'S', 40, 50, 100, 11),
    ('K2', 'A2', 'S1', 'ST001', 'C2', '02', 'Z2', 'M', 40, 50, 100, 12),
    ('K3', 'B1', 'S2', 'ST002', 'C1', '01', 'Z1', 'S', 60, 80, 160, 21),
    ('K4', 'X1', 'S3', 'ST003', 'C1', '01', 'Z1', 'S', 5, 10, 20, 31);
INSERT INTO b_depot VALUES ('D1', 'W01', '总仓', 1, 'M0', 1, NULL, '广东', '张三', NULL, '020-1', '广州路1号', '顺丰', 'SF'),
    ('D2', 'S01', '门店', 90, 'M1', 0, '2026-06-30 00:00:00', '浙江', '李四', '138', '0571-2', '杭州路2号', '', '');
INSERT INTO view_b_stock VALUES ('D1', 'K1', 5, 1), ('D1', 'K1', 3, 0), ('D1', 'K2', 2, 2), ('D2', 'K1', 7, 0);
-- 供应商（P3 停用）、入库计划（IP3 未审核，IP4 非 WMS 仓），出库计划同入库计划
INSERT INTO view_b_supplier VALUES ('P1', 'SUP01', '供应商一', 1, '2026-01-02 00:00:00'), ('P2', 'SUP02', '供应商二', 1, '2026-01-01 00:00:00'),
    ('P3', 'SUP03', '停用', 0, '2025-01-01 00:00:00');
INSERT INTO view_u_indepotplan VALUES ('IP1', 'RP001', '2026-05-01', '2026-05-01 09:00:00', '王五', '正价', '批发', 'D1', 'P1', 3, '备注', 1),
    ('IP2', 'RP002', '2026-05-03', '2026-05-03 09:00:00', '王五', NULL, NULL, 'D1', 'P2', 1, NULL, 1),
    ('IP3', 'RP003', '2026-05-03', '2026-05-03 10:00:00', '王五', NULL, NULL, 'D1', 'P2', 1, NULL, 0),
    ('IP4', 'RP004', '2026-05-03', '2026-05-03 11:00:00', '王五', NULL, NULL, 'D2', 'P2', 1, NULL, 1);
INSERT INTO view_u_indepotplansub VALUES ('IPS1', 'IP1', 'K1', 2), ('IPS2', 'IP1', 'K2', 1), ('IPS3', 'IP2', 'K3', 1);
INSERT INTO view_u_outdepotplan SELECT * FROM view_u_indepotplan;
INSERT INTO view_u_outdepotplansub SELECT * FROM view_u_indepotplansub;
-- 调出单（DB002 已确认，DB003 调入非 WMS 仓）
INSERT INTO u_outindent VALUES ('OI1', 'DB001', NULL, '2026-06-01', '2026-06-01 09:00:00', '王五', NULL, NULL, 'D2', 'D1', 5, '调拨', 0, 0),
    ('OI2', 'DB002', NULL, '2026-06-02', '2026-06-02 09:00:00', '王五', NULL, NULL, 'D2', 'D1', 1, NULL, 1, 0),
    ('OI3', 'DB003', NULL, '2026-06-03', '2026-06-03 09:00:00', '王五', NULL, NULL, 'D1', 'D2', 1, NULL, 0, 0),
    ('OI4', 'DB004', NULL, '2026-06-04', '2026-06-04 09:00:00', '王五', NULL, NULL, 'D2', 'D1', 1, NULL, 0, 0);
INSERT INTO u_outindentsub VALUES ('OS1', 'OI1', 'K1', 3, 40, 50, 100, 90, 0.9), ('OS2', 'OI1', 'K2', 2, 40, 50, 100, 90, 0.9);
-- 移库计划（YK003 未审批，YK004 两仓都非 WMS 仓）
INSERT INTO u_moveplan VALUES ('MP1', 'YK001', 0, '2026-07-01', '2026-07-01 09:00:00', '王五', NULL, NULL, 'D1', 'D2', 3, '移库', 1, 2, 0),
    ('MP2', 'YK002', 1, '2026-07-02', '2026-07-02 09:00:00', '王五', NULL, NULL, 'D2', 'D1', 1, NULL, 1, 2, 0),
    ('MP3', 'YK003', 0, '2026-07-03', '2026-07-03 09:00:00', '王五', NULL, NULL, 'D1', 'D2', 1, NULL, 1, 1, 0),
    ('MP4', 'YK004', 0, '2026-07-04', '2026-07-04 09:00:00', '王五', NULL, NULL, 'D2', 'D2', 1, NULL, 1, 2, 0);
INSERT INTO view_u_moveplansub VALUES ('MS1', 'MP1', 'K1', 2), ('MS2', 'MP1', 'K2', 1), ('MS3', 'MP2', 'K3', 1);
-- 盘点单：D1 审核过的最晚一张在 2026-07-10（未审核的和 d_type 2 的不算）
INSERT INTO u_inventory (id, code, depot_id, set_date, d_type, chk_sure) VALUES ('V1', 'PD1', 'D1', '2026-07-10 00:00:00', 0, 1),
    ('V2', 'PD2', 'D1', '2026-08-01 00:00:00', 0, 0), ('V3', 'PD3', 'D1', '2026-09-01 00:00:00', 2, 1), ('V4', 'PD4', 'D2', '2026-05-01 00:00:00', 1, 1);
-- 发货单（FH003 为差异发货单，FH004 发货仓非 WMS 仓），FH001 的明细、FH002 的物流和通知
INSERT INTO u_sell (id, code, cz_id, set_date, crdate, selltype, salestype, setdepot_id, depot_id, d_type, bypick, comment) VALUES
    ('SL1', 'FH001', 'Q1', '2026-08-01', '2026-08-01 09:00:00', '正价', '批发', 'D1', 'D2', 0, 1, '发货'),
    ('SL2', 'FH002', NULL, '2026-08-02', '2026-08-02 09:00:00', '特价', '批发', 'D1', 'D2', 0, 1, NULL),
    ('SL3', 'FH003', NULL, '2026-08-03', '2026-08-03 09:00:00', NULL, NULL, 'D1', 'D2', -1, 1, NULL),
    ('SL4', 'FH004', NULL, '2026-08-04', '2026-08-04 09:00:00', NULL, NULL, 'D2', 'D1', 0, 1, NULL);
INSERT INTO u_sellstyle (id, code, boxid, style_id, nums, j_cost, j_price, x_price, discount, s_price) VALUES ('SS1', 'SL1', 'L00001', 'S1', 3, 40, 50, 100, 1, 100);
INSERT INTO u_sellsub VALUES ('SB1', 'SL1', 'SS1', 'K1', 2, 40, 50, 100, 1, 100), ('SB2', 'SL1', 'SS1', 'K2', 1, 40, 50, 100, 1, 100);
INSERT INTO u_logistics (code, get_name, get_mobile, exp_name) VALUES ('SL2', '物流收货人', '139', 'EMS');
INSERT INTO u_sellpick (code, states, tz_name, tz_date) VALUES ('SL2', 0, '通知人', '2026-08-05 10:00:00');
INSERT INTO u_quota VALUES ('Q1', 'PH001', 0);
INSERT INTO B_MERCHANT VALUES ('M1', 'MC01', '加盟商', 1, '按季节控制可退金额');
INSERT INTO c_myn_oc_type VALUES ('正价', '按款式退货日期计算'), ('特价', '按单据退货日期计算');
INSERT INTO c_myn_oc_s_mchstyle VALUES ('正价', '批发', 'M1', 'S1', '2026-12-31', '2027-01-31');
INSERT INTO c_myn_oc_s_mch VALUES ('特价', '批发', 'M1', 30);
