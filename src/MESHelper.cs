/*
 * Wraps an Oracle database that tracks serial numbers through production steps, for COM clients.
 * The public methods check a serial's route step, hand out and store MAC, IMEI and similar codes,
 * record test results and defects, and validate a user against a resource. Many of them fill a
 * positional string array and pass it to CallProcedure, then treat an error slot that is empty,
 * null or the text "null" as success. The rest build SQL text, with values passed through Escape,
 * and run it through the query helpers. All helpers share the connection and command fields, and
 * the sql builder is shared too, so calls on one instance must not overlap. Login is checked by an
 * HTTP POST whose JSON reply is parsed by the regex-based ToDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;


namespace TalroNor
{
    
    /// <summary>
    /// COM registration: the fixed Guid is the class id, ClassInterfaceType.None exposes the class
    /// to COM only through IMESHelper, and ComSourceInterfaces names the same interface as its
    /// event source.
    /// </summary>
    [Guid("5379A8F6-EB38-4A2B-9050-52AD9757E12D")]
    [ComSourceInterfaces(typeof(IMESHelper))]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("MELRIMEX.DllService.MESHelper")]
    public class MESHelper : IMESHelper
    {
        /// <summary>
        /// Shared by every helper. Reconnect opens it lazily, and many catch blocks replace it with
        /// a fresh connection built from ConnectionStrings, so later calls use the replacement.
        /// </summary>
        private OracleConnection connection;
        /// <summary>
        /// Reused by GetRcardMOInfo, InsertMakeProcess, SetStepFinish and SetTestDetail. Each
        /// clears it before building its statement, so two of these must not run interleaved on one
        /// instance.
        /// </summary>
        private StringBuilder sql = new StringBuilder();
        private List<string> sqls = new List<string>();

        /// <summary>
        /// Sent as the "master" form field of the HTTP login POST.
        /// </summary>
        private string Master = "N_MES";

        /// <summary>
        /// Used for every connection rebuilt after a failure and for the separate connection that
        /// ExecuteSQLTran opens. Pooling=false means each new OracleConnection opens its own
        /// physical session.
        /// </summary>
        string ConnectionStrings = "Connection Timeout=0;Pooling=false;Password=<password>;User ID=N_MES;Pooling=false;Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=203.0.113.10)(PORT=1521)))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=orcl)));";
        /// <summary>
        /// Target of the login POST in the four-argument CheckUserLogin. The IP constructor
        /// rewrites its host.
        /// </summary>
        string LoginUrl = "http://203.0.113.10:8099/mes/mobile/login.action";
        /// <summary>
        /// Overwritten by each helper before use and disposed at its end. It holds no state that
        /// carries between calls.
        /// </summary>
        private OracleCommand command = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MESHelper" /> class.
        /// </summary>
        public MESHelper()
        {
            // The connection is only created here. Reconnect opens it on the first command.
            connection = new OracleConnection(ConnectionStrings);
        }

        public MESHelper(string IP)
        {
            // Rewrites the host in the fallback connection string, so connections rebuilt after a
            // failure also go to the given IP.
            ConnectionStrings = ConnectionStrings.Replace("203.0.113.10", IP);
            LoginUrl = LoginUrl.Replace("203.0.113.10", IP);
            // The first connection uses a shorter EZConnect-style string built from the IP. The
            // fuller ConnectionStrings only takes over once a catch block rebuilds the connection.
            connection = new OracleConnection("Data Source=" + IP + "/orcl;User ID=N_MES;PassWord=<password>;");
        }

        /// <summary>
        /// 获取工单软件版本
        /// </summary>
        /// <param name="iMakeCode">工单号</param>
        /// <param name="oSoftVersion">返回值:软件版本</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("获取工单软件版本")]
        public bool GetSoftVersion(string iMakeCode, out string oSoftVersion, out string oErrMessage)
        {
            oErrMessage = "";
            oSoftVersion = "";

            // CheckExist runs count(1), so it always returns one row. A missing work order is
            // caught here before the field lookup.
            if (!CheckExist("Make", "ma_Code='" + Escape(iMakeCode) + "'"))
            {

                oErrMessage = "工单号" + iMakeCode + "不存在";
                return false;

            }
            else
            {
                // getFieldDataByCondition returns "" when no row matches, and a DBNull version
                // also converts to "", so the out value is never null.
                oSoftVersion = getFieldDataByCondition("make", "ma_softversion", "ma_code='" + Escape(iMakeCode) + "'").ToString();
                return true;
            }



        }




        public bool GetInfoByMaterial(string iPCBA, out string oSN, out string oErrMessage)
        {

            oSN = "";
            oErrMessage = "";
            // Only the empty string is rejected. A null barcode still reaches the query, because
            // Escape returns null and concatenation turns it into nothing.
            if (iPCBA == "")
            {
                oErrMessage = "主板SN不能为空";
                return false;
            }
            // Maps a board barcode to the unit serial through CRAFTMATERIAL. nvl treats a null
            // cm_status as 0, so only records marked -1 are excluded, and ordering by cm_id desc
            // makes row 0 the newest binding.
            DataTable dt = (DataTable)ExecuteSql("select ms_firstsn,ms_sncode from CRAFTMATERIAL left join make on cm_makecode=ma_code left join makeserial on ms_firstsn=cm_firstsn and cm_makecode=ms_makecode  where cm_barcode='" + Escape(iPCBA) + "' and nvl(cm_status,0)<>-1 order by cm_id desc", "select");

            if (dt.Rows.Count > 0)
            {
                // A binding with no matching makeserial row yields an empty ms_sncode here. The
                // method still returns true, so callers must also check oSN for "".
                oSN = dt.Rows[0]["ms_sncode"].ToString();
            }
            else
            {

                oErrMessage = "主板SN未查询到关联信息";

            }
            // Success depends only on the message. The same three-way test ("", null, the text
            // "null") is used throughout, because procedure outputs can come back as the text
            // "null".
            if (oErrMessage != "" && oErrMessage != null && oErrMessage != "null")
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// 序列号对应工序检测
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="iResCode">岗位资源编码</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("序列号对应工序检测")]
        public bool CheckRoutePassed(string iSN, string iResCode, out string oErrMessage)
        {

            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            // The input may be a board barcode. GetInfoByMaterial tries to replace iSN with the
            // unit serial bound to it.
            String iInputSN = iSN;
            if (!GetInfoByMaterial(iSN, out iSN, out oErrMessage))
            {
                // The lookup error is discarded on purpose: input that is not a board barcode
                // falls through and is used as the serial itself.
                oErrMessage = "";
            }
            if (iSN == "")
            {
                // When no bound serial was found, iSN was set to "" by the out parameter, so the
                // original input is restored here.
                iSN = iInputSN;
            }


            oErrMessage = "";


            // Slots are positional and must line up with paramName by index. CallProcedure binds
            // all of them as InputOutput, so the v_o_ slots go in empty and come back filled.
            string[] param = new string[7];

            param[0] = "";
            param[1] = iResCode;
            param[2] = iSN;
            param[3] = "";
            param[4] = "";
            param[5] = "";
            param[6] = oErrMessage;

            string[] paramName = new string[7];
            paramName[0] = "v_i_macode";
            paramName[1] = "v_i_sourcecode";
            paramName[2] = "v_i_sncode";
            paramName[3] = "v_i_usercode";
            paramName[4] = "v_o_macode";
            paramName[5] = "v_o_msid";
            paramName[6] = "v_o_errmsg";

            // The procedure does the main route check. Its verdict arrives only through the error
            // slot, param[6].
            CallProcedure("CS_CHECKSTEPSNANDMACODE", paramName, ref param);

            oErrMessage = param[6];
            // Takes the newest makeserial row across the serial and every serial linked to it
            // through makesnrelation, in either direction. A replaced or renamed unit therefore
            // still finds its current record. max() over no rows leaves Makesn empty of data, so
            // the three strings stay "".
            DataTable Makesn = (DataTable)ExecuteSql("select ms_status,ms_stepcode,ms_nextstepcode from makeserial where ms_id=("
                                        + " select max(ms_id) from makeserial where ms_sncode " +
            " in ( select '" + Escape(iSN) + "' from dual union select sn from makesnrelation where beforesn='" + Escape(iSN) + "' and sn<>' '  union select beforesn from makesnrelation where sn='" + Escape(iSN) + "' and beforesn<>' '))", "select");

            string ms_status = "";
            string ms_stepcode = "";
            string ms_nextstepcode = "";
            if (Makesn.Rows.Count > 0)
            {
                ms_status = Makesn.Rows[0]["ms_status"].ToString();
                ms_stepcode = Makesn.Rows[0]["ms_stepcode"].ToString();
                ms_nextstepcode = Makesn.Rows[0]["ms_nextstepcode"].ToString();
            }
            // Reads the step bound to the resource. It is "" when the resource code is unknown.
            string sc_stepcode = GetStepCodeBySource(iResCode);//资源绑定的工序
            // A recorded next step that differs from this station's step fails at once, whatever
            // the procedure said. For example, next step "B" with a resource bound to "A" returns
            // the next-step message.
            if (ms_nextstepcode != "" && ms_nextstepcode != sc_stepcode)
            {
                oErrMessage = "当前序列号" + iSN + "下一工序" + ms_nextstepcode;
                return false;
            }
            // Passes when the procedure reported nothing, or when the unit has status 3 and sits
            // at this same step. That second case lets a unit marked NG by SetStepFinish be
            // retested at the station that failed it, even if the procedure complained.
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null" || (ms_status == "3" && sc_stepcode == ms_stepcode))
            {
                // A status-3 retest clears any procedure message, so oErrMessage is empty on this
                // true path.
                if (ms_status == "3")
                {
                    oErrMessage = "";
                }

                // Counts open (mbc_status=0) bad-test records for this serial at the station's
                // step.
                DataTable MB = (DataTable)ExecuteSql("select 1 from makebadcount where mbc_sncode='" + Escape(iSN) + "' and mbc_stepcode='" + Escape(sc_stepcode) + "' and mbc_status=0", "select");

                // Three or more open failures block further testing. For example, 2 rows pass, 3
                // rows return the repair message.
                if (MB.Rows.Count >= 3)
                {
                    oErrMessage = sc_stepcode + "连续三次测试不良，请进行维修";
                    return false;
                }
                return true;
            }
            return false;
        }



        /// <summary>
        /// Checks credentials directly against the employee table using bound parameters.
        /// CheckUserAndResourcePassed calls the four-argument HTTP overload instead.
        /// </summary>
        private bool CheckUserLogin(string iUserCode, string iPassWord, out string oErrorMessage)
        {
            oErrorMessage = "";

            string sql = "select em_code from employee where em_code=:UserName and em_password =:PassWord";

            // The two values bind by position to :UserName then :PassWord, in the order ExecuteSql
            // finds the colons.
            DataTable dt = (DataTable)ExecuteSql(sql, "select", iUserCode, iPassWord);

            if (dt.Rows.Count > 0)
                return true;
            else
            {
                oErrorMessage = "用户名或者密码不正确!";
                return false;
            }
        }


        /// <summary>
        /// 验证身份信息
        /// </summary>
        /// <param name="iUserCode">用户名</param>
        /// <param name="iResCode">资源编号</param>
        /// <param name="iPassWord">密码</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("验证身份信息")]
        public bool CheckUserAndResourcePassed(string iUserCode, string iResCode, string iPassWord, out string oErrMessage)
        {

            oErrMessage = "";
            // All three inputs must be non-empty before any network or database call.
            if (iUserCode == "" || iPassWord == "" || iResCode == "")
            {
                oErrMessage = "用户名,密码,岗位资源必须填写";
                return false;
            }
            // This is the HTTP login overload, with Master as the account set. On failure its
            // message, such as the server's reason or an exception text, is returned unchanged
            // through the final return false.
            if (CheckUserLogin(iUserCode, iPassWord, Master, out oErrMessage))
            {
                string SQL = "select em_code,em_type,em_name from employee where em_code=:UserName ";

                // The single value binds to :UserName.
                DataTable Employee = (DataTable)ExecuteSql(SQL, "select", iUserCode);

                if (Employee.Rows.Count > 0)
                {
                    string UserType = Employee.Rows[0]["em_type"].ToString();
                    if (iResCode == "")
                    {
                        oErrMessage = "岗位资源不允许为空";
                        return false;
                    }
                    // Only an exact em_type of "admin" takes this branch. Admins may use any
                    // resource whose sc_statuscode is AUDITED.
                    if (UserType == "admin")
                    {

                        if (CheckExist("Source", "sc_code='" + Escape(iResCode) + "' and sc_statuscode='AUDITED'"))
                        {
                            return true;
                        }
                        else
                        {
                            oErrMessage = "岗位资源编号错误或者未审核！";
                            return false;
                        }
                    }
                    else
                    {


                        // Lists every resource granted to the user's groups whose source is
                        // AUDITED. It uses the all-rows helper, because the single-row variant
                        // would keep only one grant.
                        Employee = getFieldsDatasByCondition("cs$empgroup left join cs$userresource on ur_groupcode=eg_groupcode left join source on ur_resourcecode=sc_code", new string[] { "ur_resourcecode" }, "eg_emcode = '" + Escape(iUserCode) + "' and sc_statuscode='AUDITED'");
                        if (Employee.Rows.Count > 0)
                        {
                            for (int i = 0; i < Employee.Rows.Count; i++)
                            {
                                // Exact, case-sensitive match of the requested resource against
                                // each granted resource code.
                                if (Employee.Rows[i]["ur_resourcecode"].ToString() == iResCode)
                                    return true;

                            }
                            oErrMessage = "用户不处于当前资源所属分组!";
                        }
                        else
                        {
                            oErrMessage = "岗位资源编号错误或者未审核！";
                        }
                    }
                }
                else
                    oErrMessage = "用户不存在!";

            }
            // Every failure path ends here with oErrMessage already set by the branch that failed.
            return false;

        }

        /// <summary>
        /// 分配MAC和BT信息
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="oInfo">返回 MAC^BT^NETCARD^Code1^Code2^Code3</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回TRUE,否则FALSE</returns>
        [Description("分配MAC和BT信息")]
        public bool GetAddressRangeByMO(string iSN, out  string oInfo, out string oErrMessage)
        {
            oInfo = "";
            string oMAC = "";
            string oBT = "";
            string oNETCARD = "";
            string oCode1 = "";
            string oCode2 = "";
            string oCode3 = "";


            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";

            string iMOCode = "";
            // Both the result and the message of this lookup are overwritten next. An unresolved
            // serial sends an empty work order to the procedure, which then reports its own error.
            this.GetRcardMOInfo(iSN, out iMOCode, out oErrMessage);

            // Slots 0 and 1 are inputs. Slots 2 to 7 go in empty and receive the allocated codes.
            // Slot 8 carries the error.
            string[] param = new string[9];
            param[0] = iSN;
            param[1] = iMOCode;
            param[2] = oMAC;
            param[3] = oBT;
            param[4] = oNETCARD;
            param[5] = oCode1;
            param[6] = oCode2;
            param[7] = oCode3;
            param[8] = oErrMessage;

            string[] paramName = new string[9];
            paramName[0] = "v_i_sncode";
            paramName[1] = "v_i_macode";
            paramName[2] = "v_o_mac";
            paramName[3] = "v_o_bt";
            paramName[4] = "v_o_netcard";
            paramName[5] = "v_o_code1";
            paramName[6] = "v_o_code2";
            paramName[7] = "v_o_code3";
            paramName[8] = "v_o_errmsg";

            CallProcedure("CS_GETADDRESSBYMAKECODE_FIMEI", paramName, ref param);

            // Outputs are joined as "Label:value" pairs separated by "^", and the text "null" is
            // stripped so that unassigned slots appear empty. For example, only a MAC allocated
            // gives "MAC:AA^BT:^NETCARD:^Code1:^Code2:^Code3:".
            oInfo = oInfo + "MAC:" + param[2].Replace("null", "") + "^";
            oInfo = oInfo + "BT:" + param[3].Replace("null", "") + "^";
            oInfo = oInfo + "NETCARD:" + param[4].Replace("null", "") + "^";
            oInfo = oInfo + "Code1:" + param[5].Replace("null", "") + "^";
            oInfo = oInfo + "Code2:" + param[6].Replace("null", "") + "^";
            oInfo = oInfo + "Code3:" + param[7].Replace("null", "");

            // The labelled string is built even on failure, so callers should read oInfo only when
            // the method returns true.
            oErrMessage = param[8];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }
        /// <summary>
        /// 分配IMEI和NetCode信息
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="iIMEI1">单天线</param>
        /// <param name="iNetCode">单天线</param>
        /// <param name="oInfo">返回 IMEI1^IMEI2^IMEI3^IMEI4^MEID^NETCODE^PSN^ID1^ID2^ID3</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回TRUE,否则FALSE</returns>
        [Description("分配IMEI和NetCode信息")]
        public bool GetMEIOrNetCodeRange(string iSN, string iIMEI1, string iNetCode, out  string oInfo, out string oErrMessage)
        {
            oInfo = "";

            string oIMEI1 = "";
            string oIMEI2 = "";
            string oIMEI3 = "";
            string oIMEI4 = "";
            string oMEID = "";
            string oNETCODE = "";
            string oPSN = "";
            string oID1 = "";
            string oID2 = "";
            string oID3 = "";

            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";

            string[] param = new string[15];
            param[0] = iSN;
            // The work order slot is sent empty. Only the serial, the optional IMEI and the net
            // code drive the allocation.
            param[1] = "";
            param[2] = iIMEI1;
            param[3] = iNetCode;
            param[4] = oIMEI1;
            param[5] = oIMEI2;
            param[6] = oIMEI3;
            param[7] = oIMEI4;
            param[8] = oMEID;
            param[9] = oNETCODE;
            param[10] = oPSN;
            param[11] = oID1;
            param[12] = oID2;
            param[13] = oID3;
            param[14] = oErrMessage;

            string[] paramName = new string[15];
            paramName[0] = "v_i_sncode";
            paramName[1] = "v_i_macode";
            paramName[2] = "v_i_imei";
            paramName[3] = "v_i_netcode";
            paramName[4] = "v_o_imei1";
            paramName[5] = "v_o_imei2";
            paramName[6] = "v_o_imei3";
            paramName[7] = "v_o_imei4";
            paramName[8] = "v_o_meid";
            paramName[9] = "v_o_netcode";
            paramName[10] = "v_o_psn";
            paramName[11] = "v_o_id1";
            paramName[12] = "v_o_id2";
            paramName[13] = "v_o_id3";
            paramName[14] = "v_o_errmsg";


            CallProcedure("CS_GETIMEIORNETCODERANGE_FIMEI", paramName, ref param);

            // Same "Label:value^" layout as GetAddressRangeByMO, with ten fields. The last field
            // has no trailing "^".
            oInfo = oInfo + "IMEI1:" + param[4].Replace("null", "") + "^";
            oInfo = oInfo + "IMEI2:" + param[5].Replace("null", "") + "^";
            oInfo = oInfo + "IMEI3:" + param[6].Replace("null", "") + "^";
            oInfo = oInfo + "IMEI4:" + param[7].Replace("null", "") + "^";
            oInfo = oInfo + "MEID:" + param[8].Replace("null", "") + "^";
            oInfo = oInfo + "NETCODE:" + param[9].Replace("null", "") + "^";
            oInfo = oInfo + "PSN:" + param[10].Replace("null", "") + "^";
            oInfo = oInfo + "ID1:" + param[11].Replace("null", "") + "^";
            oInfo = oInfo + "ID2:" + param[12].Replace("null", "") + "^";
            oInfo = oInfo + "ID3:" + param[13].Replace("null", "");

            oErrMessage = param[14];

            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }



        /// <summary>
        /// 根据SN获取工单信息
        /// </summary>
        /// <param name="iSN">输入</param>
        /// <param name="oMoCode">返回 MO</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回TRUE,否则FALSE</returns>
        [Description("获取序列号对应工单信息")]
        public bool GetRcardMOInfo(string iSN, out string oMoCode, out string oErrMessage)
        {

            oMoCode = "";
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";

            sql.Clear();
            // Matches the serial itself plus any serial linked to it through makesnrelation in
            // either direction, and keeps the highest ms_id. That is the unit's most recent
            // makeserial record.
            sql.Append("select max(ms_id) from makeserial where ms_sncode in (select '" + Escape(iSN) + "' from dual union select sn from ");
            sql.Append("makesnrelation where beforesn='" + Escape(iSN) + "' and sn<>' '  union select beforesn from makesnrelation where sn='" + Escape(iSN) + "' and beforesn<>' ')");
            DataTable dt = (DataTable)ExecuteSql(sql.ToString(), "select");
            // max() always returns one row, so Rows[0] exists. With no match its value is DBNull,
            // which becomes "".
            string ms_id = dt.Rows[0][0].ToString();

            // With ms_id "" the condition is ms_id='', which Oracle treats as NULL, so it matches
            // nothing and oMoCode is "". The failure branch below then runs.
            oMoCode = getFieldDataByCondition("MakeSerial", "ms_makecode", "ms_id='" + Escape(ms_id) + "'").ToString();

            if (oMoCode != "")
                return true;
            oErrMessage = "序列号:" + iSN + " 未归属工单";
            return false;


        }

        /// <summary>
        /// 查询Mobile机已分配的信息
        /// </summary>
        /// <param name="iSN">SN</param>
        /// <param name="oJson">返回格式 {"MAC":MAC1234,"BT":BT3254,"IMEI1":IMEI1435,"IMEI2":IMEI2355,"IMEI3":IMEI3174}</param>
        /// <param name="oErrMessage">错误返回信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("查询已分配的信息")]
        public bool GetMobileAllInfo(string iSN, out string oJson, out string oErrMessage)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            oErrMessage = "";
            oJson = "";
            // The input may be a serial, a first serial, or either IMEI. The highest matching
            // ms_id picks the newest record.
            string MaxMsID = getFieldDataByCondition("makeserial", "max(ms_id)", "ms_sncode='" + Escape(iSN) + "' or ms_firstsn='" + Escape(iSN) + "' or ms_imei1='" + Escape(iSN) + "' or ms_imei2='" + Escape(iSN) + "'").ToString();

            if (MaxMsID != "")
            {
                // rownum=1 limits this to one row. Beyond the row count check below, the selected
                // columns are not read; the procedure fetches the values itself.
                DataTable dt = getFieldsDataByCondition("MakeSerial", new string[] { "ms_id", "ms_mac", "ms_bt", "ms_meid", "ms_netcode", "ms_psn", "ms_imei1", "ms_imei2", "ms_imei3", "ms_othcode1", "ms_othcode2", "ms_othcode3", "ms_othid1", "ms_othid2", "ms_othid3" }, "ms_id='" + Escape(MaxMsID) + "'");


                if (dt.Rows.Count > 0)
                {
                    String v_ms_id = MaxMsID;
                    String v_i_code1 = "";
                    String v_i_code2 = "";
                    String v_i_code3 = "";
                    String v_i_code4 = "";
                    String v_i_code5 = "";
                    String v_i_code6 = "";
                    String v_i_code7 = "";
                    String v_i_code8 = "";
                    String v_i_code9 = "";
                    String v_i_code10 = "";
                    String v_i_code11 = "";
                    String v_i_code12 = "";
                    String v_i_code13 = "";
                    String v_i_code14 = "";
                    String v_i_code15 = "";
                    String v_i_code16 = "";
                    String v_i_code17 = "";
                    String v_i_code18 = "";
                    String v_i_code19 = "";
                    String v_i_code20 = "";
                    String v_i_code21 = "";
                    String v_i_code22 = "";
                    String v_i_code23 = "";
                    String v_i_code24 = "";
                    String v_i_code25 = "";
                    // Slot 0 carries the record id in. The 25 code slots go in empty and each
                    // comes back empty, "null", or "KEY^VALUE".
                    string[] Params = new string[]{v_ms_id,v_i_code1,v_i_code2,v_i_code3,v_i_code4,v_i_code5,v_i_code6, v_i_code7, 
                                                   v_i_code8,v_i_code9,v_i_code10,v_i_code11,v_i_code12,v_i_code13,v_i_code14, v_i_code15, 
                                                   v_i_code16,v_i_code17,v_i_code18,v_i_code19,v_i_code20,v_i_code21,v_i_code22, v_i_code23, 
                                                   v_i_code24,v_i_code25};
                    string[] ParamsName = new string[] { "v_ms_id", "v_i_code1", "v_i_code2",
                                                          "v_i_code3",
                                                          "v_i_code4",
                                                          "v_i_code5", "v_i_code6",
                                                          "v_i_code7",
                                                          "v_i_code8","v_i_code9","v_i_code10","v_i_code11",
                                                          "v_i_code12",
                                                          "v_i_code13","v_i_code14","v_i_code15","v_i_code16",
                                                          "v_i_code17",
                                                          "v_i_code18","v_i_code19","v_i_code20","v_i_code21",
                                                          "v_i_code22",
                                                          "v_i_code23","v_i_code24","v_i_code25"
                                                         };//输出参数名称 


                    CallProcedure("GetMobileAllInfo_NEW", ParamsName, ref Params);

                    // Starts at 1 to skip the echoed ms_id.
                    for (int i = 1; i < Params.Length; i++)
                    {
                        if (Params[i] != "" && Params[i] != "null" && Params[i] != null)
                        {
                            // Splits on "^": the first part is the JSON key and the second is its
                            // value, so "MAC^AA11" becomes "MAC":"AA11". A repeated key makes
                            // Dictionary.Add throw, and a slot without "^" throws on index 1.
                            dic.Add(Params[i].Split('^')[0], Params[i].Split('^')[1]);
                        }
                    }

                    // JavaScriptSerializer writes a flat object of string values. It is "{}" when
                    // no slot returned data.
                    oJson = js.Serialize(dic);
                    oErrMessage = "";
                    return true;

                }
                else
                {
                    oErrMessage = "序列号" + iSN + "不存在";

                    return false;
                }
            }
            else
            {
                oErrMessage = "序列号" + iSN + "不存在";
                return false;
            }


        }

        private void InsertMakeProcess(string iSnCode, string iMakeCode, string iSourceCode, string iMPKind, string result, string iUserCode)
        {
            string StepCode = ""; string StepName = ""; string LineCode = "";
            // The step, its name and the line are all taken from the resource row. They stay "" if
            // the resource is unknown.
            GetStepCodeAndNameAndLineBySource(iSourceCode, out StepCode, out StepName, out LineCode);

            // Setting Length to 0 clears the shared builder, the same as Clear().
            sql.Length = 0;
            sql.Append("insert into MakeProcess(mp_id,mp_makecode,mp_maid, mp_mscode,mp_sncode,mp_stepcode,mp_stepname,");
            sql.Append("mp_craftcode,mp_craftname,mp_kind,mp_result,mp_indate,mp_inman,mp_wccode,mp_linecode,mp_sourcecode,mp_snstatus,mp_sncheckno,mp_snoutboxcode)");
            // Insert-select: one MakeProcess row is produced per joined make/makeserial row.
            // Nothing is inserted when the join finds no match.
            sql.Append("select MakeProcess_seq.nextval, ma_code,ma_id,ms_code,ms_sncode,'" + Escape(StepCode) + "','" + Escape(StepName) + "',");
            sql.Append("ma_craftcode,ma_craftname,'" + Escape(iMPKind) + "','" + Escape(result) + "',sysdate,'" + Escape(iUserCode) + "',ma_wccode,'" + Escape(LineCode) + "','" + Escape(iSourceCode) + "',");
            sql.Append("ms_status,ms_checkno,ms_outboxcode from make left join makeserial on ms_makecode=ma_code left join step on st_code=ms_stepcode ");
            // The st_code filter ties the record to the serial's current step. A unit whose
            // ms_stepcode differs from the resource's step writes no history row.
            sql.Append("where ms_sncode='" + Escape(iSnCode) + "' and ma_code='" + Escape(iMakeCode) + "' and st_code='" + Escape(StepCode) + "'");
            ExecuteSql(sql.ToString(), "insert");
        }


        /// <summary>
        /// 写入SN的Wifi,BT信息
        /// </summary>
        /// <param name="iSN">输入</param>
        /// <param name="iMac">输入</param>
        /// <param name="iBT">输入</param>
        /// <param name="iNetCard">输入</param>
        /// <param name="iCode1">输入</param>
        /// <param name="iCode2">输入</param>
        /// <param name="iCode3">输入</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true,否则返回false</returns>
        [Description("写入SN的Wifi,BT信息")]
        public bool SetAddressInfo(string iSN, string iMac, string iBT, string iNetCard, string iCode1, string iCode2, string iCode3, out  string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";

            // Slots 0 to 6 are inputs. Slot 7 returns the procedure's error text.
            string[] param = new string[8];
            param[0] = iSN;
            param[1] = iMac;
            param[2] = iBT;
            param[3] = iNetCard;
            param[4] = iCode1;
            param[5] = iCode2;
            param[6] = iCode3;
            param[7] = oErrMessage;

            string[] paramName = new string[8];
            paramName[0] = "v_i_sncode";
            paramName[1] = "v_i_mac";
            paramName[2] = "v_i_bt";
            paramName[3] = "v_i_netcard";
            paramName[4] = "v_i_code1";
            paramName[5] = "v_i_code2";
            paramName[6] = "v_i_code3";
            paramName[7] = "v_o_errmsg";



            CallProcedure("CS_SETADDRESSINFO_FIMEI", paramName, ref param);
            oErrMessage = param[7];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }


        /// <summary>
        /// 序列号跳到下一 步
        /// </summary>
        /// <param name="iMakeCode">输入MO</param>
        /// <param name="iSourceCode">输入站点资源号</param>
        /// <param name="iSN">输入SN</param>
        /// <param name="iMPKind">Single/MP</param>
        /// <param name="iResult">结果写OK或者NG</param>
        /// <param name="iUserCode">用户工号</param>
        /// <param name="iErrCode">以","号分割的不良代码</param>
        /// <param name="oErrMessage">返回消息</param>
        /// <returns>成功返回true，否则返回false</returns>

        [Description("序列号跳到下一 步")]
        private bool SetStepFinish(string iMakeCode, string iSourceCode, string iSN, string iMPKind, string iResult, string iUserCode, string iErrCode, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";


            // The serial's current step within this work order. It is compared with the resource
            // step below to decide the status-3 recovery.
            string ms_stepcode = getFieldDataByCondition("Makeserial", "ms_stepcode", "ms_sncode='" + Escape(iSN) + "' and ms_makecode='" + Escape(iMakeCode) + "'").ToString(); //当前SN所在的工序
            string sc_stepcode = GetStepCodeBySource(iSourceCode);//资源绑定的工序
            // The defect group of the station's step. It is stored on every defect row inserted
            // for an NG result.
            string st_badgroupcode = getFieldDataByCondition("step", "st_badgroupcode", "st_code='" + Escape(sc_stepcode) + "'").ToString(); //当前资源工序的不良代码分组

            // Only "OK" and "NG" are accepted, case-sensitive. Anything else returns before the
            // procedure is called.
            switch (iResult)
            {
                case "OK":
                    break;
                case "NG":
                    if (iErrCode == "")
                    {
                        oErrMessage = "测试结果为NG时必须传递不良代码";
                        return false;
                    }
                    //删除不良未处理 
                    UpdateByCondition("makebad", "mb_status=-1", "mb_sncode='" + Escape(iSN) + "' and mb_makecode='" + Escape(iMakeCode) + "' and mb_stepcode='" + Escape(sc_stepcode) + "' and mb_status=0");
                    //INSERT不良

                    String[] BadCodes = iErrCode.Split(',');
                    // Builds an insert-select split into a head and a tail, so each defect code
                    // can be placed between them. The tail joins stepProduct on the serial's next
                    // step to fill mb_soncode.
                    sql.Length = 0;
                    sql.Append("insert into makebad(mb_id,mb_makecode,mb_mscode,mb_sncode,mb_inman,mb_indate,mb_stepcode");
                    sql.Append(",mb_sourcecode,mb_badcode,mb_badtable,mb_bgcode,mb_soncode,mb_status) select makebad_seq.nextval");
                    sql.Append(",ma_code,ms_code,ms_sncode,'" + Escape(iUserCode) + "',sysdate,'" + Escape(sc_stepcode) + "','" + Escape(iSourceCode) + "',");
                    string badSqlHead = sql.ToString();
                    sql.Length = 0;
                    sql.Append(",'',");
                    sql.Append("'" + Escape(st_badgroupcode) + "',sp_soncode,'0' from make left join makeSerial on ms_makecode=ma_code left join stepProduct on ");
                    sql.Append("sp_mothercode=ma_prodcode and sp_stepcode=ms_nextstepcode where ms_sncode='" + Escape(iSN) + "' and ms_makecode='" + Escape(iMakeCode) + "'");
                    string badSqlTail = sql.ToString();
                    List<string> SQLs = new List<string>();
                    for (int i = 0; i < BadCodes.Length; i++)
                    {

                        // One statement per comma-separated code. For example, "E1,E2" gives two
                        // inserts, while "E1," gives a second insert with an empty mb_badcode.
                        SQLs.Add(badSqlHead + "'" + Escape(BadCodes[i]) + "'" + badSqlTail);
                    }
                    // The defect inserts run in one transaction on their own connection, so either
                    // all codes are stored or none are. The status-3 update that follows runs
                    // outside that transaction.
                    ExecuteSQLTran(SQLs.ToArray());
                    //更新状态 
                    ExecuteSql("update makeserial set ms_status='3' where ms_sncode='" + Escape(iSN) + "' and ms_makecode='" + Escape(iMakeCode) + "'", "update");



                    // After NG the serial has status 3. The procedure call at the end still runs,
                    // so the result is recorded for the step.
                    break;
                default:
                    oErrMessage = "测试结果必须为NG或者OK";
                    return false;

            }
            // OK at the serial's current step is the path that clears an earlier NG.
            if (ms_stepcode == sc_stepcode && iResult == "OK")
            {
                DataTable df = getFieldsDataByCondition("makeserial", new string[] { "ms_status", "ms_craftcode", "ms_prodcode" }, "ms_sncode='" + Escape(iSN) + "' and ms_makecode='" + Escape(iMakeCode) + "'");
                if (df.Rows.Count > 0)
                {
                    string status = df.Rows[0]["ms_status"].ToString();
                    string craftcode = df.Rows[0]["ms_craftcode"].ToString();
                    string prodcode = df.Rows[0]["ms_prodcode"].ToString();
                    // Only a unit still marked 3, meaning failed, is reset. Its next step is
                    // looked up from the routing for its craft and product, its status set to 1,
                    // and all its open defects closed.
                    if (status == "3")
                    {
                        // An empty result means no routing detail was found for this step.
                        // ms_nextstepcode is then set to '', which Oracle stores as NULL.
                        string _ms_nextstepcode = getFieldDataByCondition("craft left join craftdetail on cr_id=cd_crid ", "cd_nextstepcode", "cr_code='" + Escape(craftcode) + "' and cr_prodcode='" + Escape(prodcode) + "' and cd_stepcode='" + Escape(sc_stepcode) + "'").ToString();

                        UpdateByCondition("makeserial", "ms_status=1,ms_nextstepcode='" + Escape(_ms_nextstepcode) + "'", "ms_sncode='" + Escape(iSN) + "' and ms_makecode='" + Escape(iMakeCode) + "'");
                        UpdateByCondition("makebad", "mb_status=-1", "mb_sncode='" + Escape(iSN) + "' and mb_makecode='" + Escape(iMakeCode) + "'");
                    }
                    //如果状态是3，则更新下一工序为当前工单对应工艺路线的下一工序
                }


            }

            // Every accepted result, OK or NG, ends in the procedure that records the step result.
            // Its error slot decides the return value.
            return CS_SetFinish(iMakeCode, iSourceCode, iSN, iUserCode, iResult, out oErrMessage);

        }

        /// <summary>
        /// 整机信息写入接口(支持同时更改多个项目：整机信息读取、Wi-Fi MAC、BT Address、SN 打印）
        /// </summary>
        /// <param name="iTSN">旧SN</param>
        /// <param name="iSN">被置换的SN</param>
        /// <param name="iSourceCode">站点资源编码</param>
        /// <param name="iOperater">操作人(16进制大写)</param>
        /// <param name="iResult">OK,NG</param>
        /// <param name="iErrCode">有:以逗号分隔，没有:传空</param>
        /// <param name="oErrorMessage">返回信息</param>
        /// <returns></returns>
        [Description("设置测试结果，结果必须为NG或者OK")]
        public bool SetMobileData(string iTSN, string iSN, string iSourceCode, string iOperater, string iResult, string iErrCode, string flag, out string oErrorMessage)
        {

            // Slots 0 to 5 are inputs. Slot 6 returns the error text. Empty source, operator and
            // result values are passed through for the procedure to judge.
            string[] param = new string[7];
            oErrorMessage = "";
            if (iTSN == "")
            {
                oErrorMessage = "TSN不能为空";
                return false;
            }
            if (iSN == "")
            {
                oErrorMessage = "SN不能为空";
                return false;
            }
            param[0] = iTSN;
            param[1] = iSN;
            param[2] = iSourceCode;
            param[3] = iOperater;
            param[4] = iResult;
            param[5] = iErrCode;
            param[6] = oErrorMessage;

            string[] paramName = new string[7];
            paramName[0] = "v_i_tsn";
            paramName[1] = "v_i_sncode";
            paramName[2] = "v_i_sourcecode";
            paramName[3] = "v_i_usercode";
            paramName[4] = "v_i_result";
            paramName[5] = "v_i_errcode";
            paramName[6] = "v_o_errmsg";


            // The procedure handles the serial replacement and the result recording in one call.
            CallProcedure("CS_DLLSNCHANGE_TOOL", paramName, ref param);

            oErrorMessage = param[6];

            if (oErrorMessage == "" || oErrorMessage == null || oErrorMessage == "null")
                return true;
            return false;
        }



        private bool CS_SetFinish(string iMakeCode, string iSourceCode, string iSN, string iUserCode, string iResult, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            // Positional slots matching paramName. Only slot 5 is read back.
            string[] param = new string[6];
            param[0] = iMakeCode;
            param[1] = iSourceCode;
            param[2] = iSN;
            param[3] = iUserCode;
            param[4] = iResult;
            param[5] = oErrMessage;

            string[] paramName = new string[6];
            paramName[0] = "v_i_macode";
            paramName[1] = "v_i_sourcecode";
            paramName[2] = "v_i_sncode";
            paramName[3] = "v_i_usercode";
            paramName[4] = "v_i_result";
            paramName[5] = "v_o_errmsg";



            CallProcedure("CS_SETSTEPRESULT_TOOL", paramName, ref param);


            oErrMessage = param[5];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;

        }




        /// <summary>
        /// 设置测试结果写入表格最后一个参数值不能为空值
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="iClass">输入179 电量，配件178</param>
        /// <param name="iResCode">岗位资源编码</param>
        /// <param name="iTestDetail">返回值:二维数组key带上项目索引到200</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("设置测试结果")]
        public bool SetTestDetail(string iSN, string iClass, string iResCode, string[,] iTestDetail, out string oErrMessage)
        {

            // This check also rejects null, unlike most public methods here.
            if (iSN == "" || iSN == null)
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";
            string MOCode = "";
            // The work order is required because every inserted row stores it.
            if (!this.GetRcardMOInfo(iSN, out MOCode, out oErrMessage))
            {
                return false;
            }
            sql.Clear();
            // All inserts are placed in one anonymous PL/SQL block, so they run as a single round
            // trip.
            sql.Append("begin ");
            bool IsBreak = false;
            // Row count comes from the total element count divided by 200, which assumes a second
            // dimension of 200. For example, string[3,200] has Length 600, giving 3 rows.
            for (int i = 0; i < iTestDetail.Length / 200; i++)
            {
                string preSql = "Insert into MES_TEST(STD_ID,STD_SN,STD_MAKECODE,STD_CLASS,STD_TESTDATE,";
                string endSql = ")values(MES_TEST_SEQ.nextval,'" + Escape(iSN) + "','" + Escape(MOCode) + "','" + Escape(iClass) + "',sysdate,";
                for (int k = 0; k < 200; k++)
                {
                    // Column 0 is the item name. An empty or null name stops this row and all
                    // later rows, so it marks the end of the data.
                    if (k == 0)
                    {
                        preSql = preSql + "STD_ITEMNAME,";
                        if (iTestDetail[i, k] == "" || iTestDetail[i, k] == null)
                        {
                            IsBreak = true;
                            break;
                        }
                    }
                    else
                    {
                        // Columns 1 to 199 map to STD_ITEM1 to STD_ITEM199. Every value, empty or
                        // not, is written as a quoted literal.
                        preSql = preSql + "STD_ITEM" + k.ToString() + " ,";
                    }
                    endSql = endSql + "'" + Escape(iTestDetail[i, k]) + "',";

                }
                if (IsBreak)
                {
                    break;
                }
                // Substring drops the trailing comma from both the column list and the value list
                // before closing the statement.
                sql.Append(preSql.Substring(0, preSql.Length - 1) + endSql.Substring(0, endSql.Length - 1) + ");");
            }
            sql.Append("end;");
            // Exceptions from the block propagate. Otherwise the method returns true without
            // checking how many rows were written.
            ExecuteSql(sql.ToString(), "insert");


            return true;

        }

        /// <summary>
        /// 设置IMEI信息
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="iIMEI1">输入IMEI1</param>
        /// <param name="iIMEI2">输入IMEI2</param>
        /// <param name="iIMEI3">输入IMEI3</param>
        /// <param name="iIMEI4">输入IMEI4</param>
        /// <param name="iMEID">输入MEID</param>
        /// <param name="iNETCODE">输入NETCODE</param>
        /// <param name="iID1">输入ID1</param>
        /// <param name="iID2">输入ID2</param>
        /// <param name="iID3">输入ID3</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("设置IMEI信息")]
        public bool SetIMEIInfo(string iSN, string iIMEI1, string iIMEI2, string iIMEI3, string iIMEI4, string iMEID, string iNETCODE, string iID1, string iID2, string iID3, out  string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";


            string[] param = new string[12];
            param[0] = iSN;
            param[1] = iIMEI1;
            param[2] = iIMEI2;
            param[3] = iIMEI3;
            param[4] = iIMEI4;
            param[5] = iMEID;
            param[6] = iNETCODE;
            // The PSN slot is always sent empty.
            param[7] = "";
            param[8] = iID1;
            param[9] = iID2;
            param[10] = iID3;
            param[11] = oErrMessage;

            string[] paramName = new string[12];
            paramName[0] = "v_i_sncode";
            paramName[1] = "v_i_imei1";
            paramName[2] = "v_i_imei2";
            paramName[3] = "v_i_imei3";
            paramName[4] = "v_i_imei4";
            paramName[5] = "v_i_meid";
            paramName[6] = "v_i_netcode";
            paramName[7] = "v_i_psn";
            paramName[8] = "v_i_id1";
            paramName[9] = "v_i_id2";
            paramName[10] = "v_i_id3";
            paramName[11] = "v_o_errmsg";


            CallProcedure("CS_SETIMEIINFO_FIMEI", paramName, ref param);

            oErrMessage = param[11];
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return true;
            return false;
        }

        /// <summary>
        /// 设置测试结果
        /// </summary>
        /// <param name="iSN">输入SN</param>
        /// <param name="iResCode">岗位资源编码</param>
        /// <param name="iOperator">操作人</param>
        /// <param name="iResult">写OK或者NG</param>
        /// <param name="iErrCode">以","号分割的不良代码</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("设置测试结果")]
        public bool SetPcbaData(string iSN, string iResCode, string iOperator, string iResult, string iErrCode, out string oErrMessage)
        {

            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            String iInputSN = iSN;
            // Same barcode-to-serial mapping and fallback as in CheckRoutePassed. A barcode input
            // is recorded against the unit serial.
            if (!GetInfoByMaterial(iSN, out iSN, out oErrMessage))
            {
                oErrMessage = "";
            }
            if (iSN == "")
            {
                iSN = iInputSN;
            }
            oErrMessage = "";
            string MOCode = "";
            // The work order must resolve. Otherwise its message is returned and nothing is
            // written.
            this.GetRcardMOInfo(iSN, out MOCode, out oErrMessage);
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null")
                return SetStepFinish(MOCode, iResCode, iSN, "", iResult, iOperator, iErrCode, out oErrMessage);
            else
                return false;
        }

        /// <summary>
        /// 序列号归属工单
        /// </summary>
        /// <param name="iMO">输入MO</param>
        /// <param name="iSN">输入SN</param>
        /// <param name="iResCode">岗位资源编码</param>
        /// <param name="oErrMessage">返回值:错误信息</param>
        /// <returns>成功返回true，否则返回false</returns>
        [Description("序列号归属工单")]
        public bool GoMo(string iMO, string iSN, string iResCode, out string oErrMessage)
        {
            if (iSN == "")
            {
                oErrMessage = "SN不能为空";
                return false;
            }
            oErrMessage = "";

            string[] param = new string[7];


            // Same procedure as CheckRoutePassed, but with the caller's work order instead of an
            // empty one, so the serial is checked against that order.
            param[0] = iMO;
            param[1] = iResCode;
            param[2] = iSN;
            param[3] = "";
            param[4] = "";
            param[5] = "";
            param[6] = oErrMessage;

            string[] paramName = new string[7];
            paramName[0] = "v_i_macode";
            paramName[1] = "v_i_sourcecode";
            paramName[2] = "v_i_sncode";
            paramName[3] = "v_i_usercode";
            paramName[4] = "v_o_macode";
            paramName[5] = "v_o_msid";
            paramName[6] = "v_o_errmsg";

            CallProcedure("CS_CHECKSTEPSNANDMACODE", paramName, ref param);

            oErrMessage = param[6];
            // Unlike CheckRoutePassed, only records with exactly this serial are considered;
            // linked serials are ignored.
            DataTable Makesn = (DataTable)ExecuteSql("select ms_status,ms_stepcode,ms_nextstepcode from makeserial where ms_id=("
                                        + " select max(ms_id) from makeserial where ms_sncode='" + Escape(iSN) + "')", "select");

            string ms_status = "";
            string ms_stepcode = "";
            string ms_nextstepcode = "";
            if (Makesn.Rows.Count > 0)
            {
                ms_status = Makesn.Rows[0]["ms_status"].ToString();
                ms_stepcode = Makesn.Rows[0]["ms_stepcode"].ToString();
                ms_nextstepcode = Makesn.Rows[0]["ms_nextstepcode"].ToString();
            }
            string sc_stepcode = GetStepCodeBySource(iResCode);//资源绑定的工序
            // A mismatch with the recorded next step fails even when the procedure reported
            // success.
            if (ms_nextstepcode != "" && ms_nextstepcode != sc_stepcode)
            {
                oErrMessage = "当前序列号" + iSN + "下一工序" + ms_nextstepcode;
                return false;
            }
            // Same acceptance rule as CheckRoutePassed: a clean procedure result, or a status-3
            // retest at the same step. There is no open-failure limit here.
            if (oErrMessage == "" || oErrMessage == null || oErrMessage == "null" || (ms_status == "3" && sc_stepcode == ms_stepcode))
            {
                if (ms_status == "3")
                {
                    oErrMessage = "";
                }
                return true;
            }
            return false;

        }


        private void GetStepCodeAndNameAndLineBySource(string Source, out string StepCode, out string StepName, out string LineCode)
        {
            StepCode = "";
            LineCode = "";
            StepName = "";



            // getFieldsDataByCondition adds rownum=1, so a duplicated resource code yields an
            // arbitrary single row.
            DataTable tmpdr = getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname", "sc_linecode" }, "sc_code='" + Escape(Source) + "'");
            if (tmpdr.Rows.Count > 0)
            {


                StepCode = tmpdr.Rows[0]["sc_stepcode"].ToString();
                StepName = tmpdr.Rows[0]["sc_stepname"].ToString();
                LineCode = tmpdr.Rows[0]["sc_linecode"].ToString();

            }


        }


        private void GetStepCodeAndNameBySource(string Source, out string StepCode, out string StepName)
        {
            StepCode = "";
            StepName = "";

            // sc_linecode is selected but not returned by this variant.
            DataTable tmpdr = getFieldsDataByCondition("source", new string[] { "sc_stepcode", "sc_stepname", "sc_linecode" }, "sc_code='" + Escape(Source) + "'");
            if (tmpdr.Rows.Count > 0)
            {

                StepCode = tmpdr.Rows[0]["sc_stepcode"].ToString();
                StepName = tmpdr.Rows[0]["sc_stepname"].ToString();

            }


        }

        private string GetStepCodeBySource(string Source)
        {
            // Returns "" for an unknown resource or a null step.
            return getFieldDataByCondition("source", "sc_stepcode", "sc_code='" + Escape(Source) + "'").ToString();
        }

        private string GetStepName(string st_code)
        {
            return getFieldDataByCondition("step", "st_name", "st_code='" + Escape(st_code) + "'").ToString();
        }

        /// <summary>
        /// 根据条件字段查询数据
        /// </summary>
        /// <param name="TableName">查询的表</param>
        /// <param name="Field">字段名</param>
        /// <param name="Condition">条件表达式</param>
        /// <returns></returns>
        private object getFieldDataByCondition(string TableName, string Field, string Condition)
        {
            DataTable tmpdr = new DataTable();
            // The table, field and condition are inserted as raw text, so callers must escape any
            // literal values themselves.
            string sql = "select " + Field + " from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter DBAdapter = new OracleDataAdapter();
            DBAdapter.SelectCommand = command;
            try
            {
                DBAdapter.Fill(tmpdr);
            }
            catch (Exception)
            {
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                DBAdapter = new OracleDataAdapter();
                DBAdapter.SelectCommand = command;
                DBAdapter.Fill(tmpdr);
            }
            DBAdapter.Dispose();
            command.Dispose();

            if (tmpdr.Rows.Count > 0)
            {

                // Only the first column of the first row is returned. It can be DBNull, which
                // callers turn into "" with ToString.
                return tmpdr.Rows[0][0];
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// 根据条件字段查询数据
        /// </summary>
        /// <param name="TableName">查询的表</param>
        /// <param name="Fields">字段名数组</param>
        /// <param name="Condition">条件表达式</param>
        /// <returns></returns>
        private DataTable getFieldsDataByCondition(string TableName, string[] Fields, string Condition)
        {
            DataTable tmpdr = new DataTable();

            string sql = "select ";
            sql += AddField(Fields);
            // rownum=1 is joined with "and", and AND binds tighter than OR, so a Condition
            // containing OR must be wrapped in parentheses or the limit applies only to its last
            // branch.
            sql += " from " + TableName + " where " + Condition + " and rownum=1";
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter DBAdapter = new OracleDataAdapter(command);
            try
            {
                DBAdapter.Fill(tmpdr);
            }
            catch (Exception)
            {
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                DBAdapter = new OracleDataAdapter();
                DBAdapter.SelectCommand = command;
                DBAdapter.Fill(tmpdr);
            }
            DBAdapter.Dispose();
            command.Dispose();
            return tmpdr;

        }

        /// <summary>
        /// 根据条件字段查询数据
        /// </summary>
        /// <param name="TableName">查询的表</param>
        /// <param name="Fields">字段名数组</param>
        /// <param name="Condition">条件表达式</param>
        /// <returns></returns>
        private DataTable getFieldsDatasByCondition(string TableName, string[] Fields, string Condition)
        {
            DataTable tmpdr = new DataTable();

            string sql = "select ";
            sql += AddField(Fields);
            // No row limit: used where every matching row matters, such as the resource grants in
            // CheckUserAndResourcePassed.
            sql += " from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter DBAdapter = new OracleDataAdapter(command);
            try
            {
                DBAdapter.Fill(tmpdr);
            }
            catch (Exception)
            {
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                DBAdapter = new OracleDataAdapter();
                DBAdapter.SelectCommand = command;
                DBAdapter.Fill(tmpdr);
            }
            DBAdapter.Dispose();
            command.Dispose();
            return tmpdr;

        }

        /// <summary>
        /// 查询表中某个字段值DATATABLE
        /// </summary>
        /// <param name="TableName">查询的表</param>
        /// <param name="Fields">字段名</param>
        /// <returns></returns>
        private DataTable getFieldsDatas(string TableName, string Fields)
        {
            DataTable tmpdr = new DataTable();
            string sql = "select ";
            sql += Fields;
            // Reads the whole table with no filter.
            sql += " from " + TableName;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter DBAdapter = new OracleDataAdapter(command);
            DBAdapter.SelectCommand = command;
            try
            {
                DBAdapter.Fill(tmpdr);
            }
            catch (Exception)
            {
                connection = new OracleConnection(ConnectionStrings);
                connection.Open();
                command = new OracleCommand(sql, connection);
                DBAdapter = new OracleDataAdapter();
                DBAdapter.SelectCommand = command;
                DBAdapter.Fill(tmpdr);
            }
            DBAdapter.Dispose();
            command.Dispose();
            return tmpdr;

        }


        /// <summary>
        /// 判断数据是否存在
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Condition">条件语句</param>
        /// <returns></returns>
        private bool CheckExist(string TableName, string Condition)
        {
            DataTable tmpdr = new DataTable();
            // count(1) always yields exactly one row, so Rows[0] exists. Unlike the other helpers,
            // a failed fill here is not retried.
            string sql = "select count(1) from " + TableName + " where " + Condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            OracleDataAdapter DBAdapter = new OracleDataAdapter(command);
            DBAdapter.Fill(tmpdr);
            DBAdapter.Dispose();
            command.Dispose();
            return int.Parse(tmpdr.Rows[0][0].ToString()) > 0;

        }


        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="SQL">执行的SQL文</param>
        /// <param name="Type">参数类型(SELECT,DELETE,UPDATE,INSERT</param>
        /// <param name="names">参数列表</param>
        /// <returns>动作成功后返回成功的行数(UPDATE,DELETE,INSERT)，查询后返回结果集合(SELECT)</returns>
        private Object ExecuteSql(string SQL, string Type, params Object[] names)
        {
            Object Result = null;

            command = new OracleCommand(SQL, connection);

            Reconnect(command);
            // With values supplied, bind names are read from the SQL: the text is split on ':' and
            // each piece after a colon is read up to a space, comma or ')'. For example,
            // "em_code=:UserName and em_password =:PassWord" gives UserName and PassWord.
            if (names.Length > 0)
            {
                string[] SQLs = SQL.Split(':');
                StringBuilder[] parameterName = new StringBuilder[SQLs.Length - 1];
                for (int j = 0; j < SQLs.Length - 1; j++)
                {

                    char[] arraySQL = SQLs[j + 1].ToCharArray();
                    parameterName[j] = new StringBuilder();
                    for (int i = 0; i < arraySQL.Length; i++)
                    {
                        if (arraySQL[i] != ' ' && arraySQL[i] != ',' && arraySQL[i] != ')')
                        {

                            parameterName[j].Append(arraySQL[i]);
                        }
                        else
                        {
                            break;
                        }
                    }



                }
                for (int i = 0; i < parameterName.Length; i++)
                {
                    // Values pair with names by position, and OracleCommand binds by position
                    // unless BindByName is set. The number of values must equal the number of
                    // colons, and a colon inside a literal would count as well.
                    command.Parameters.Add(new OracleParameter(parameterName[i].ToString(), names[i]));
                }
            }
            // Type is case-insensitive. SELECT returns a DataTable, the three write types return
            // the affected-row count, and any other type returns null without running anything.
            switch (Type.ToUpper())
            {

                case "SELECT":
                    OracleDataAdapter DBAdapter = new OracleDataAdapter(command);
                    Result = new DataTable();
                    try
                    {
                        DBAdapter.Fill((DataTable)Result);
                    }
                    catch (Exception)
                    {
                        connection = new OracleConnection(ConnectionStrings);
                        connection.Open();

                        // The same command, with its bound parameters, is moved to the new
                        // connection and filled once more.
                        command.Connection = connection;
                        DBAdapter = new OracleDataAdapter();
                        DBAdapter.SelectCommand = command;
                        DBAdapter.Fill((DataTable)Result);

                    }
                    break;
                case "DELETE":
                    try
                    {
                        Result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // Retries once on a fresh connection, which also replaces the shared
                        // field. Each write runs outside any explicit transaction.
                        command.Connection = connection = new OracleConnection(ConnectionStrings);
                        command.Connection.Open();
                        Result = command.ExecuteNonQuery();
                    }
                    break;
                case "UPDATE":
                    try
                    {
                        Result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        command.Connection = connection = new OracleConnection(ConnectionStrings);
                        command.Connection.Open();
                        Result = command.ExecuteNonQuery();
                    }
                    break;
                case "INSERT":
                    try
                    {
                        Result = command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        command.Connection = connection = new OracleConnection(ConnectionStrings);
                        command.Connection.Open();
                        Result = command.ExecuteNonQuery();
                    }
                    break;
                default:
                    break;
            }
            command.Dispose();

            return Result;


        }

        /// <summary>
        /// 事物方式执行数据修改插入删除
        /// </summary>
        /// <param name="SQL">参数为数个sql</param>
        private void ExecuteSQLTran(params string[] SQL)
        {
            // Uses its own new connection rather than the shared field, so the transaction is
            // isolated from other helper calls. Reconnect has nothing to do, because the
            // connection is already open.
            command = new OracleCommand();
            command.Connection = new OracleConnection(ConnectionStrings);
            command.Connection.Open();
            Reconnect(command);
            OracleTransaction trans = command.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
            command.Transaction = trans;
            try
            {
                foreach (string s in SQL)
                {
                    // Null or empty entries are skipped, so callers may pass sparse arrays.
                    if (!string.IsNullOrEmpty(s))
                    {
                        command.CommandText = s;
                        command.ExecuteNonQuery();

                    }
                }

                trans.Commit();
            }
            catch (OracleException ex)
            {
                // Only an OracleException rolls back. It is rethrown as a plain Exception that
                // keeps just the message text.
                trans.Rollback();
                throw new Exception(ex.Message);

            }
            finally
            {
                // The connection is always closed here, on success or after a rollback.
                command.Connection.Close();
            }
            command.Dispose();


        }


        /// <summary>
        /// 更新SQL语句
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="update">更新表达式</param>
        /// <param name="condition">条件表达式</param>
        /// <returns></returns>
        private string UpdateByCondition(string TableName, string update, string condition)
        {
            // The update expression and condition are raw SQL. The returned text is only the
            // statement, not an affected-row count.
            string sql = "update " + TableName + " set " + update + " where " + condition;
            command = new OracleCommand(sql, connection);
            Reconnect(command);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
                command.Connection = connection = new OracleConnection(ConnectionStrings);
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            command.Dispose();

            return sql;
        }


        /// <summary>
        /// 调用存储过程（入口参数为string[],反回参数也为串）
        /// </summary>
        /// <param name="ProcedureName">存储过程名称</param>
        /// <param name="ParamName">与存储过程中的参数一一对应的参数名数组（此函数中必须以..._i开输入参数，以...._o开头）</param>
        /// <param name="param">输入输出参数</param>
        private void CallProcedure(string ProcedureName, string[] ParamName, ref string[] param)
        {
            command = new OracleCommand(ProcedureName);
            command.Connection = connection;
            Reconnect(command);
            command.CommandText = ProcedureName;
            command.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < param.Length; i++)
            {
                // Every slot is bound as a 200-character Varchar2 InputOutput parameter, named
                // from ParamName at the same index. ParamName must have at least as many entries
                // as param.
                command.Parameters.Add(new OracleParameter(ParamName[i], OracleDbType.Varchar2, 200, param[i], ParameterDirection.InputOutput));

            }
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {

                // A failed call is retried once on a fresh connection that also replaces the
                // shared field. A second failure propagates.
                command.Connection = connection = new OracleConnection(ConnectionStrings);
                command.Connection.Open();
                command.ExecuteNonQuery();
            }




            // All parameters are copied back, inputs included. A null output value renders as the
            // text "null", which is why callers test for "null" as well as "" and strip it from
            // outputs.
            for (int i = 0; i < command.Parameters.Count; i++)
                param[i] = command.Parameters[i].Value.ToString();

            command.Dispose();
        }


        /// <summary>
        /// 添加SQL语句查询的列
        /// </summary>
        /// <param name="Fields">字段名数组</param>
        /// <returns></returns>
        private string AddField(string[] Fields)
        {
            // For example, {"ms_id","ms_mac"} gives " ms_id,ms_mac": the leading space is kept and
            // the trailing comma removed. An empty array gives "".
            string column = " ";
            foreach (string item in Fields)
            {
                column += item + ",";
            }
            return column.Substring(0, column.Length - 1);
        }

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        /// <param name="value">字符串值</param>
        /// <returns></returns>
        private string Escape(string value)
        {
            // Doubles each single quote, so "a'b" becomes "a''b" inside an SQL literal. Null stays
            // null and concatenates as nothing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 提取as关键字后的所有字段
        /// </summary>
        /// <param name="field">以逗号分隔的字段</param>
        /// <returns></returns>
        private string[] GetField(string field)
        {
            // Keeps the text after the last "as" in each comma-separated piece. For example,
            // "ma_code as code, ms_sncode as sn" gives {"code","sn"}.
            string[] arrayField = field.Split(',');

            for (int i = 0; i < arrayField.Length; i++)
            {
                // A piece without "as" gives LastIndexOf -1, so the substring starts at index 1
                // and drops the first character: "abc" becomes "bc".
                arrayField[i] = arrayField[i].Substring(arrayField[i].LastIndexOf("as") + 2, arrayField[i].Length - arrayField[i].LastIndexOf("as") - 2).Trim();
            }
            return arrayField;
        }

        private void Reconnect(OracleCommand cmd)
        {
            // Only the Closed state triggers Open. Any other state is left as it is.
            if (cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
            }
        }




        #region 用户登录验证

        private bool CheckUserLogin(string iUserCode, string iPassWord, string Master, out string oErrorMessage)
        {
            oErrorMessage = "";
            try
            {
                // Any exception on this path, including a timeout, an unreachable host or a
                // malformed reply, is caught below and returned as its message with false.
                HttpWebRequest request = WebRequest.Create(LoginUrl) as HttpWebRequest;
                if (request == null)
                {
                    return false;
                }
                request.Method = "POST";
                // Timeout is in milliseconds, so the login server has one second to answer.
                request.Timeout = 1000;
                request.ContentType = "application/x-www-form-urlencoded";

                #region 添加Post 参数
                Hashtable param = new Hashtable();
                param.Add("username", iUserCode);
                param.Add("password", iPassWord);
                param.Add("master", Master);
                StringBuilder builder = new StringBuilder();
                if (param != null && param.Count != 0)
                {
                    foreach (string key in param.Keys)
                    {
                        // Values are URL-encoded. The body starts with "&", and Hashtable order is
                        // not defined, so the field order can vary between runs.
                        builder.Append("&" + key + "=" + Uri.EscapeDataString(param[key].ToString()));
                    }
                    byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                #endregion

                request.Headers.GetValues("Content-Type");

                using (WebResponse response = request.GetResponse())
                {
                    using (response.GetResponseStream())
                    {

                        StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                        string strJson = sr.ReadToEnd();
                        Dictionary<string, object> dic = ToDictionary(strJson);

                        // A reply counts as a successful login when it contains the key
                        // "erpaccount". Otherwise its "reason" value is returned; a missing
                        // "reason" throws and is reported through the catch.
                        if (!dic.ContainsKey("erpaccount"))
                        {
                            oErrorMessage = dic["reason"].ToString();
                            return false;
                        }
                        sr.Close();

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                oErrorMessage = ex.Message;
                return false;
            }

        }

        private Dictionary<string, object> ToDictionary(string JsonData)
        {
            Object data = null;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // A top-level array becomes one entry "List" holding a dictionary per object. The lazy
            // {...} match ends at the first "}", so nested objects are split wrongly.
            if (JsonData.StartsWith("["))
            {
                //List
                List<Dictionary<string, object>> List = new List<Dictionary<string, object>>();
                MatchCollection mc = Regex.Matches(JsonData, "{[\\s\\S]+?}");
                foreach (Match m in mc)
                {
                    List.Add(ToDictionary(m.ToString()));
                }
                data = List;
                dic.Add("List", data);
            }
            else
            {
                //获取键值对
                MatchCollection mc = Regex.Matches(JsonData, "\"(.+?)\": {0,1}(\\[[\\s\\S]+?\\]|null|\".+?\"|-{0,1}\\d*)");
                // Values are matched as an array, null, a quoted string, or an optional minus sign
                // followed by digits. Other literals match as an empty value, and decimals keep
                // only their integer part. For example, {"erpaccount":"abc","code":0} gives
                // erpaccount="abc" and code="0".
                foreach (Match m in mc)
                {
                    try
                    {
                        if (m.Groups[2].ToString().StartsWith("["))
                        {

                            //key集合
                            List<Dictionary<string, object>> List = new List<Dictionary<string, object>>();
                            MatchCollection mc2 = Regex.Matches(m.Groups[2].ToString(), "{[\\s\\S]+?}");
                            foreach (Match m2 in mc2)
                            {
                                List.Add(ToDictionary(m2.ToString()));
                            }
                            data = List;


                        }
                        else if (m.Groups[2].ToString().ToLower() == "null")
                            data = null;
                        else
                            data = m.Groups[2].ToString();

                        // The key and the value are stored as text without their quotes. A
                        // repeated key makes Add throw, and the catch ignores it, so the first
                        // value is kept.
                        dic.Add(m.Groups[1].ToString(), data);
                    }
                    catch
                    {

                    }
                }
            }
            return dic;
        }
        #endregion


    }
    
    
}
