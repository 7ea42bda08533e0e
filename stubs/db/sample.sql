-- MES 数据库替身的样例主数据: 每次载入前清空, 测试据此回到已知状态
delete from make;
delete from makeserial;
delete from makesnrelation;
delete from makebadcount;
delete from craftmaterial;
delete from employee;
delete from source;
delete from cs$empgroup;
delete from cs$userresource;
delete from step;
delete from makebad;
delete from stepproduct;
delete from craft;
delete from craftdetail;
delete from MES_TEST;
delete from addresspool;
delete from imeipool;

insert into make (ma_code, ma_softversion, ma_prodcode, ma_craftcode) values ('MO-0001', 'V1.0.3', 'P1000', 'CR-P1000');
insert into craft (cr_id, cr_code, cr_prodcode) values (1, 'CR-P1000', 'P1000');
insert into craftdetail (cd_crid, cd_detno, cd_stepcode, cd_nextstepcode) values (1, 1, 'S-PCBA', 'S-FT');
insert into craftdetail (cd_crid, cd_detno, cd_stepcode, cd_nextstepcode) values (1, 2, 'S-FT', null);
insert into step (st_code, st_badgroupcode) values ('S-PCBA', 'BG-PCBA');
insert into step (st_code, st_badgroupcode) values ('S-FT', 'BG-FT');
insert into source (sc_code, sc_stepcode, sc_statuscode) values ('RES-PCBA', 'S-PCBA', 'AUDITED');
insert into source (sc_code, sc_stepcode, sc_statuscode) values ('RES-FT', 'S-FT', 'AUDITED');
insert into source (sc_code, sc_stepcode, sc_statuscode) values ('RES-OLD', 'S-FT', 'ENTERING');
insert into employee (em_code, em_name, em_type, em_password) values ('ADMIN', '管理员', 'admin', 'admin123');
insert into employee (em_code, em_name, em_type, em_password) values ('OP01', '作业员', 'operator', 'op123');
insert into cs$empgroup (eg_emcode, eg_groupcode) values ('OP01', 'G-PCBA');
insert into cs$userresource (ur_groupcode, ur_resourcecode) values ('G-PCBA', 'RES-PCBA');
insert into makeserial (ms_id, ms_code, ms_sncode, ms_firstsn, ms_makecode, ms_prodcode, ms_craftcode, ms_status, ms_nextstepcode)
  values (1, 'SN0001', 'SN0001', 'SN0001', 'MO-0001', 'P1000', 'CR-P1000', 0, 'S-PCBA');
insert into craftmaterial (cm_id, cm_makecode, cm_firstsn, cm_barcode, cm_status) values (1, 'MO-0001', 'SN0001', 'PCBA0001', 0);
insert into addresspool (ap_mac, ap_makecode, ap_bt, ap_netcard, ap_code1, ap_code2, ap_code3)
  values ('A4:5E:60:00:00:01', 'MO-0001', 'A4:5E:60:10:00:01', 'A4:5E:60:20:00:01', 'C1-0001', 'C2-0001', 'C3-0001');
insert into addresspool (ap_mac, ap_makecode, ap_bt, ap_netcard, ap_code1, ap_code2, ap_code3)
  values ('A4:5E:60:00:00:02', 'MO-0001', 'A4:5E:60:10:00:02', 'A4:5E:60:20:00:02', 'C1-0002', 'C2-0002', 'C3-0002');
insert into imeipool (ip_imei1, ip_makecode, ip_imei2, ip_imei3, ip_imei4, ip_meid, ip_netcode, ip_psn, ip_id1, ip_id2, ip_id3)
  values ('860000000000011', 'MO-0001', '860000000000012', '860000000000013', '860000000000014', 'A0000000000001', 'NC0001', 'PSN0001', 'ID1-0001', 'ID2-0001', 'ID3-0001');
insert into imeipool (ip_imei1, ip_makecode, ip_imei2, ip_imei3, ip_imei4, ip_meid, ip_netcode, ip_psn, ip_id1, ip_id2, ip_id3)
  values ('860000000000021', 'MO-0001', '860000000000022', '860000000000023', '860000000000024', 'A0000000000002', 'NC0002', 'PSN0002', 'ID1-0002', 'ID2-0002', 'ID3-0002');
