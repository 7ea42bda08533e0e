-- 替身: MES 数据库服务器上的存储过程 (真库无法获得), 按 MESHelper.cs 的调用写成, 在 MariaDB 的 Oracle 模式下执行。
-- 参数名和顺序与 MESHelper.cs 传入的一致, 全部为 in out varchar2。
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

DELIMITER ;
