/*
 * Declares a COM-visible dual interface for manufacturing-execution operations, mostly keyed by a
 * serial number. Each method returns a bool for success and passes result data and error text back
 * through out strings.
 */
using System;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;
using System.Web.Script.Serialization;

namespace TalroNor
{
    /// <summary>
    /// The fixed GUID is the interface identity COM clients bind to, so changing it or reordering
    /// members breaks already-compiled early-bound callers.
    /// </summary>
    [Guid("974DEAD2-9D4C-4728-87EA-2407752E300F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMESHelper
    {
        /// <summary>
        /// Only this member pins its dispatch ID, so late-bound callers can rely on 12 for it; the
        /// runtime assigns the others.
        /// </summary>
        [DispId(12)]
        bool CheckRoutePassed(string iSN, string iResCode, out string oErrMessage);
        bool GetRcardMOInfo(string iSN, out string oMoCode, out string oErrMessage);
        bool CheckUserAndResourcePassed(string iUserCode, string iResCode, string iPassWord, out string oErrMessage);
        bool GetAddressRangeByMO(string iSN, out string oInfo, out string oErrMessage);
        bool SetAddressInfo(string iSN, string iMac, string iBT, string iNetCard, string iCode1, string iCode2, string iCode3, out string oErrorMessage);
        /// <summary>
        /// The test detail is a two-dimensional string array, which crosses COM as a SAFEARRAY.
        /// </summary>
        bool SetTestDetail(string iSN, string iTestResult, string iResCode, string[,] iTestDetail, out string oErrMessage);
        bool GetMEIOrNetCodeRange(string iSnCode, string iIMEI1, string iNetCode, out string oInfo, out string oErrMessage);
        bool SetIMEIInfo(string iSN, string iIMEI1, string iIMEI2,string iIMEI3,string iIMEI4, string iMEID, string iNETCODE, string iID1, string iID2, string iID3, out string oErrMessage);
        bool GetMobileAllInfo(string iSnCode, out string oInfo,out string oErrorMessage);
        bool SetMobileData(string iTSN, string iSN, string iSourceCode, string iOperator, string iResult, string iErrCode, string flag, out string oErrorMessage);
        bool SetPcbaData(string iSN, string iResCode, string iOperator, string iResult, string iErrCode, out string oErrMessage);
        bool GoMo(string iMO, string iSN, string iResCode, out string oErrMessage);
        bool GetInfoByMaterial(string iPCBA, out string oSN, out string oErrMessage);
        bool GetSoftVersion(string iSN, out string oSoftVersion, out string oErrMessage);
    }
}
