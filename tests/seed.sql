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
