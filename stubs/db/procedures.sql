-- 替身: MES 数据库服务器上的存储过程 (真库无法获得), 按 MESHelper.cs 的调用写成, 在 MariaDB 的 Oracle 模式下执行。
-- 参数名和顺序与 MESHelper.cs 传入的一致, 全部为 in out varchar2。
-- 工单可分配的地址 (MAC/BT/NETCARD/Code1-3) 与 IMEI 号段, 分配给序列号后记下 ap_sncode / ip_sncode
create table addresspool (
  ap_mac varchar2(50) primary key,
  ap_makecode varchar2(50),
  ap_bt varchar2(50),
  ap_netcard varchar2(50),
  ap_code1 varchar2(100),
  ap_code2 varchar2(100),
  ap_code3 varchar2(100),
  ap_sncode varchar2(50)
);

create table imeipool (
  ip_imei1 varchar2(50) primary key,
  ip_makecode varchar2(50),
  ip_imei2 varchar2(50),
  ip_imei3 varchar2(50),
  ip_imei4 varchar2(50),
  ip_meid varchar2(50),
  ip_netcode varchar2(50),
  ip_psn varchar2(50),
  ip_id1 varchar2(100),
  ip_id2 varchar2(100),
  ip_id3 varchar2(100),
  ip_sncode varchar2(50)
);

DELIMITER /

-- 检查序列号与工单、岗位资源: 新序列号在工单首道工序的资源上归属工单; 返回工单号和 ms_id
create or replace procedure CS_CHECKSTEPSNANDMACODE(v_i_macode in out varchar2, v_i_sourcecode in out varchar2,
  v_i_sncode in out varchar2, v_i_usercode in out varchar2, v_o_macode in out varchar2, v_o_msid in out varchar2,
  v_o_errmsg in out varchar2)
as
  v_step varchar2(50);
  v_first varchar2(50);
  v_msid number;
  v_makecode varchar2(50);
  v_status number;
  v_next varchar2(50);
begin
  v_o_errmsg := null;
  select max(sc_stepcode) into v_step from source where sc_code = v_i_sourcecode and sc_statuscode = 'AUDITED';
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  if v_step is null then
    v_o_errmsg := '岗位资源' || v_i_sourcecode || '不存在或未审核';
  elsif v_msid is null then
    select max(cd_stepcode) into v_first from make, craft, craftdetail
     where ma_code = v_i_macode and cr_code = ma_craftcode and cr_prodcode = ma_prodcode and cd_crid = cr_id
       and cd_detno = (select min(d.cd_detno) from craftdetail d where d.cd_crid = cr_id);
    if v_first is null then
      v_o_errmsg := '序列号' || v_i_sncode || '不存在';
    elsif v_first <> v_step then
      v_o_errmsg := '岗位资源' || v_i_sourcecode || '不是工单' || v_i_macode || '的首道工序' || v_first;
    else
      select nvl(max(ms_id), 0) + 1 into v_msid from makeserial;
      insert into makeserial (ms_id, ms_code, ms_sncode, ms_firstsn, ms_makecode, ms_prodcode, ms_craftcode, ms_status, ms_nextstepcode)
        select v_msid, v_i_sncode, v_i_sncode, v_i_sncode, ma_code, ma_prodcode, ma_craftcode, 0, v_first from make where ma_code = v_i_macode;
      v_o_macode := v_i_macode;
      v_o_msid := v_msid;
    end if;
  else
    select ms_makecode, ms_status, ms_nextstepcode into v_makecode, v_status, v_next from makeserial where ms_id = v_msid;
    v_o_macode := v_makecode;
    v_o_msid := v_msid;
    if v_i_macode is not null and v_i_macode <> v_makecode then
      v_o_errmsg := '序列号' || v_i_sncode || '属于工单' || v_makecode;
    elsif v_status = 2 then
      v_o_errmsg := '序列号' || v_i_sncode || '已完工';
    elsif v_status = 3 then
      v_o_errmsg := '序列号' || v_i_sncode || '测试不良';
    elsif v_next <> v_step then
      v_o_errmsg := '当前序列号' || v_i_sncode || '下一工序' || v_next;
    end if;
  end if;
end;
/

-- 记录序列号在岗位资源工序的测试结果: OK 过站到工艺的下一工序 (没有则完工), NG 记不良次数
create or replace procedure CS_SETSTEPRESULT_TOOL(v_i_macode in out varchar2, v_i_sourcecode in out varchar2,
  v_i_sncode in out varchar2, v_i_usercode in out varchar2, v_i_result in out varchar2, v_o_errmsg in out varchar2)
as
  v_step varchar2(50);
  v_msid number;
  v_next varchar2(50);
begin
  v_o_errmsg := null;
  select max(sc_stepcode) into v_step from source where sc_code = v_i_sourcecode;
  select max(ms_id) into v_msid from makeserial
   where ms_sncode = v_i_sncode and ms_makecode = v_i_macode and (ms_nextstepcode = v_step or ms_stepcode = v_step);
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不在岗位资源' || v_i_sourcecode || '的工序';
  elsif v_i_result = 'OK' then
    select max(cd_nextstepcode) into v_next from makeserial, craft, craftdetail
     where ms_id = v_msid and cr_code = ms_craftcode and cr_prodcode = ms_prodcode and cd_crid = cr_id and cd_stepcode = v_step;
    update makeserial set ms_stepcode = v_step, ms_nextstepcode = v_next, ms_status = nvl2(v_next, 1, 2) where ms_id = v_msid;
    update makebadcount set mbc_status = 1 where mbc_sncode = v_i_sncode and mbc_stepcode = v_step and mbc_status = 0;
  elsif v_i_result = 'NG' then
    update makeserial set ms_stepcode = v_step, ms_status = 3 where ms_id = v_msid;
    insert into makebadcount (mbc_sncode, mbc_stepcode, mbc_status) values (v_i_sncode, v_step, 0);
  else
    v_o_errmsg := '测试结果必须为NG或者OK';
  end if;
end;
/

-- 序列号置换: TSN 改为 SN (记入 makesnrelation), 并记录在岗位资源的测试结果
create or replace procedure CS_DLLSNCHANGE_TOOL(v_i_tsn in out varchar2, v_i_sncode in out varchar2,
  v_i_sourcecode in out varchar2, v_i_usercode in out varchar2, v_i_result in out varchar2, v_i_errcode in out varchar2,
  v_o_errmsg in out varchar2)
as
  v_msid number;
  v_makecode varchar2(50);
  v_used number;
begin
  v_o_errmsg := null;
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_tsn;
  select max(ms_makecode) into v_makecode from makeserial where ms_id = v_msid;
  select count(1) into v_used from makeserial where ms_sncode = v_i_sncode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_tsn || '不存在';
  elsif v_used > 0 then
    v_o_errmsg := '序列号' || v_i_sncode || '已被使用';
  else
    CS_SETSTEPRESULT_TOOL(v_makecode, v_i_sourcecode, v_i_tsn, v_i_usercode, v_i_result, v_o_errmsg);
    if v_o_errmsg is null then
      insert into makesnrelation (beforesn, sn) values (v_i_tsn, v_i_sncode);
      update makeserial set ms_sncode = v_i_sncode where ms_id = v_msid;
    end if;
  end if;
end;
/

-- 给序列号分配其工单最小的空闲地址; 已分配过的序列号再次取得同一组
create or replace procedure CS_GETADDRESSBYMAKECODE_FIMEI(v_i_sncode in out varchar2, v_i_macode in out varchar2,
  v_o_mac in out varchar2, v_o_bt in out varchar2, v_o_netcard in out varchar2, v_o_code1 in out varchar2,
  v_o_code2 in out varchar2, v_o_code3 in out varchar2, v_o_errmsg in out varchar2)
as
  v_mac varchar2(50);
begin
  v_o_errmsg := null;
  select max(ap_mac) into v_mac from addresspool where ap_sncode = v_i_sncode;
  if v_mac is null then
    select min(ap_mac) into v_mac from addresspool where ap_makecode = v_i_macode and ap_sncode is null;
  end if;
  if v_i_macode is null then
    v_o_errmsg := '序列号' || v_i_sncode || '未归属工单';
  elsif v_mac is null then
    v_o_errmsg := '工单' || v_i_macode || '没有可分配的MAC';
  else
    update addresspool set ap_sncode = v_i_sncode where ap_mac = v_mac;
    select ap_mac, ap_bt, ap_netcard, ap_code1, ap_code2, ap_code3
      into v_o_mac, v_o_bt, v_o_netcard, v_o_code1, v_o_code2, v_o_code3 from addresspool where ap_mac = v_mac;
  end if;
end;
/

-- 写入序列号的地址信息; MAC 不可已在其他序列号上
create or replace procedure CS_SETADDRESSINFO_FIMEI(v_i_sncode in out varchar2, v_i_mac in out varchar2,
  v_i_bt in out varchar2, v_i_netcard in out varchar2, v_i_code1 in out varchar2, v_i_code2 in out varchar2,
  v_i_code3 in out varchar2, v_o_errmsg in out varchar2)
as
  v_msid number;
  v_taken number;
begin
  v_o_errmsg := null;
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  select count(1) into v_taken from makeserial where ms_mac = v_i_mac and ms_sncode <> v_i_sncode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  elsif v_taken > 0 then
    v_o_errmsg := 'MAC' || v_i_mac || '已被其他序列号使用';
  else
    update makeserial set ms_mac = v_i_mac, ms_bt = v_i_bt, ms_netcard = v_i_netcard, ms_othcode1 = v_i_code1,
      ms_othcode2 = v_i_code2, ms_othcode3 = v_i_code3 where ms_id = v_msid;
  end if;
end;
/

-- 给序列号分配其工单的 IMEI 号段: 传入 IMEI1 或 NetCode 时取该组, 否则取最小的空闲组; 已分配过的再次取得同一组
create or replace procedure CS_GETIMEIORNETCODERANGE_FIMEI(v_i_sncode in out varchar2, v_i_macode in out varchar2,
  v_i_imei in out varchar2, v_i_netcode in out varchar2, v_o_imei1 in out varchar2, v_o_imei2 in out varchar2,
  v_o_imei3 in out varchar2, v_o_imei4 in out varchar2, v_o_meid in out varchar2, v_o_netcode in out varchar2,
  v_o_psn in out varchar2, v_o_id1 in out varchar2, v_o_id2 in out varchar2, v_o_id3 in out varchar2,
  v_o_errmsg in out varchar2)
as
  v_makecode varchar2(50);
  v_imei varchar2(50);
begin
  v_o_errmsg := null;
  select nvl(v_i_macode, max(ms_makecode)) into v_makecode from makeserial where ms_sncode = v_i_sncode;
  if v_i_imei is not null or v_i_netcode is not null then
    select max(ip_imei1) into v_imei from imeipool where ip_makecode = v_makecode
       and (ip_imei1 = v_i_imei or ip_netcode = v_i_netcode) and nvl(ip_sncode, v_i_sncode) = v_i_sncode;
  else
    select max(ip_imei1) into v_imei from imeipool where ip_sncode = v_i_sncode;
    if v_imei is null then
      select min(ip_imei1) into v_imei from imeipool where ip_makecode = v_makecode and ip_sncode is null;
    end if;
  end if;
  if v_makecode is null then
    v_o_errmsg := '序列号' || v_i_sncode || '未归属工单';
  elsif v_imei is null then
    v_o_errmsg := '工单' || v_makecode || '没有可分配给序列号' || v_i_sncode || '的IMEI';
  else
    update imeipool set ip_sncode = v_i_sncode where ip_imei1 = v_imei;
    select ip_imei1, ip_imei2, ip_imei3, ip_imei4, ip_meid, ip_netcode, ip_psn, ip_id1, ip_id2, ip_id3
      into v_o_imei1, v_o_imei2, v_o_imei3, v_o_imei4, v_o_meid, v_o_netcode, v_o_psn, v_o_id1, v_o_id2, v_o_id3
      from imeipool where ip_imei1 = v_imei;
  end if;
end;
/

-- 写入序列号的 IMEI 信息; IMEI1 不可已在其他序列号上
create or replace procedure CS_SETIMEIINFO_FIMEI(v_i_sncode in out varchar2, v_i_imei1 in out varchar2,
  v_i_imei2 in out varchar2, v_i_imei3 in out varchar2, v_i_imei4 in out varchar2, v_i_meid in out varchar2,
  v_i_netcode in out varchar2, v_i_psn in out varchar2, v_i_id1 in out varchar2, v_i_id2 in out varchar2,
  v_i_id3 in out varchar2, v_o_errmsg in out varchar2)
as
  v_msid number;
  v_taken number;
begin
  v_o_errmsg := null;
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  select count(1) into v_taken from makeserial where ms_imei1 = v_i_imei1 and ms_sncode <> v_i_sncode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  elsif v_taken > 0 then
    v_o_errmsg := 'IMEI' || v_i_imei1 || '已被其他序列号使用';
  else
    update makeserial set ms_imei1 = v_i_imei1, ms_imei2 = v_i_imei2, ms_imei3 = v_i_imei3, ms_imei4 = v_i_imei4,
      ms_meid = v_i_meid, ms_netcode = v_i_netcode, ms_psn = v_i_psn, ms_othid1 = v_i_id1, ms_othid2 = v_i_id2,
      ms_othid3 = v_i_id3 where ms_id = v_msid;
  end if;
end;
/

-- 序列号上的各个号码, 依次为 标签^值 (空的不给)
create or replace procedure GetMobileAllInfo_NEW(v_ms_id in out varchar2, v_i_code1 in out varchar2,
  v_i_code2 in out varchar2, v_i_code3 in out varchar2, v_i_code4 in out varchar2, v_i_code5 in out varchar2,
  v_i_code6 in out varchar2, v_i_code7 in out varchar2, v_i_code8 in out varchar2, v_i_code9 in out varchar2,
  v_i_code10 in out varchar2, v_i_code11 in out varchar2, v_i_code12 in out varchar2, v_i_code13 in out varchar2,
  v_i_code14 in out varchar2, v_i_code15 in out varchar2, v_i_code16 in out varchar2, v_i_code17 in out varchar2,
  v_i_code18 in out varchar2, v_i_code19 in out varchar2, v_i_code20 in out varchar2, v_i_code21 in out varchar2,
  v_i_code22 in out varchar2, v_i_code23 in out varchar2, v_i_code24 in out varchar2, v_i_code25 in out varchar2)
as
begin
  select nvl2(ms_sncode, 'SN^' || ms_sncode, null), nvl2(ms_mac, 'MAC^' || ms_mac, null),
         nvl2(ms_bt, 'BT^' || ms_bt, null), nvl2(ms_netcard, 'NETCARD^' || ms_netcard, null),
         nvl2(ms_othcode1, 'Code1^' || ms_othcode1, null), nvl2(ms_othcode2, 'Code2^' || ms_othcode2, null),
         nvl2(ms_othcode3, 'Code3^' || ms_othcode3, null), nvl2(ms_imei1, 'IMEI1^' || ms_imei1, null),
         nvl2(ms_imei2, 'IMEI2^' || ms_imei2, null), nvl2(ms_imei3, 'IMEI3^' || ms_imei3, null),
         nvl2(ms_imei4, 'IMEI4^' || ms_imei4, null), nvl2(ms_meid, 'MEID^' || ms_meid, null),
         nvl2(ms_netcode, 'NETCODE^' || ms_netcode, null), nvl2(ms_psn, 'PSN^' || ms_psn, null),
         nvl2(ms_othid1, 'ID1^' || ms_othid1, null), nvl2(ms_othid2, 'ID2^' || ms_othid2, null),
         nvl2(ms_othid3, 'ID3^' || ms_othid3, null)
    into v_i_code1, v_i_code2, v_i_code3, v_i_code4, v_i_code5, v_i_code6, v_i_code7, v_i_code8, v_i_code9,
         v_i_code10, v_i_code11, v_i_code12, v_i_code13, v_i_code14, v_i_code15, v_i_code16, v_i_code17
    from makeserial where ms_id = v_ms_id;
end;
/

DELIMITER ;
