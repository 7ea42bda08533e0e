/*
 * Tests the address and code-allocation members of MESHelper against the sample database. xUnit
 * builds a new class instance for each test, so the field initializer reloads the sample data and
 * gives every test a fresh helper. Sample.Query then reads the stored rows directly, checking what
 * was written rather than only the return value. Tests that need a second serial first enter
 * SN0002 into MO-0001 through GoMo, because an SN outside an order is refused.
 */
using System.Data;
using Xunit;

namespace TalroNor.Tests
{
    public class AddressTests
    {
        /// <summary>
        /// Runs once per test, because xUnit constructs this class anew for each one; this is what
        /// keeps a GoMo or SetAddressInfo in one test from leaking into the next.
        /// </summary>
        readonly MESHelper mes = Sample.Reset();
        /// <summary>
        /// Shared out targets. error is also passed as the assertion message, so a failed True
        /// shows the helper's own reason.
        /// </summary>
        string info, error;

        /// <summary>
        /// The codes the tests expect for the first SN drawn from the MO-0001 pool: NAME:value
        /// pairs joined with ^.
        /// </summary>
        const string FirstAddress = "MAC:A4:5E:60:00:00:01^BT:A4:5E:60:10:00:01^NETCARD:A4:5E:60:20:00:01^Code1:C1-0001^Code2:C2-0001^Code3:C3-0001";

        [Fact]
        public void GetAddressRangeByMO_GivesTheSameCodesAgain_AndTheNextOnesToAnotherSn()
        {
            // SN0002 must belong to MO-0001 before it can draw codes; GetAddressRangeByMO refuses
            // an SN of no order with 未归属工单.
            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            Assert.True(mes.GetAddressRangeByMO("SN0001", out info, out error), error);
            Assert.Equal(FirstAddress, info);
            // A second call for the same SN gives back the same set rather than taking the next
            // one.
            Assert.True(mes.GetAddressRangeByMO("SN0001", out info, out error), error);
            Assert.Equal(FirstAddress, info);

            // Another SN takes the next set: the MAC and BT last byte goes from 01 to 02.
            Assert.True(mes.GetAddressRangeByMO("SN0002", out info, out error), error);
            Assert.StartsWith("MAC:A4:5E:60:00:00:02^BT:A4:5E:60:10:00:02^", info);
        }

        [Fact]
        public void GetAddressRangeByMO_RefusesAnSnOfNoOrderOrAnEmptyPool()
        {
            Assert.False(mes.GetAddressRangeByMO("SN9999", out info, out error));
            Assert.Contains("未归属工单", error);

            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            Assert.True(mes.GoMo("MO-0001", "SN0003", "RES-PCBA", out error), error);
            Assert.True(mes.GetAddressRangeByMO("SN0001", out info, out error), error);
            Assert.True(mes.GetAddressRangeByMO("SN0002", out info, out error), error);
            // Only two sets are taken by SN0001 and SN0002, so the test relies on the sample pool
            // for MO-0001 holding exactly two.
            Assert.False(mes.GetAddressRangeByMO("SN0003", out info, out error));
            Assert.Contains("没有可分配的MAC", error);
        }

        [Fact]
        public void SetAddressInfo_WritesTheCodesOnTheSn()
        {
            Assert.True(mes.SetAddressInfo("SN0001", "A4:5E:60:00:00:01", "BT01", "NC01", "C1", "C2", "C3", out error), error);
            DataRow row = Sample.Query("select ms_mac,ms_bt,ms_netcard,ms_othcode1,ms_othcode2,ms_othcode3 from makeserial where ms_sncode='SN0001'").Rows[0];
            // ItemArray follows the select list order, so the six values must match the six
            // arguments in the same positions.
            Assert.Equal(new object[] { "A4:5E:60:00:00:01", "BT01", "NC01", "C1", "C2", "C3" }, row.ItemArray);
        }

        [Fact]
        public void SetAddressInfo_RefusesATakenMacOrAnEmptySn()
        {
            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            // The other codes are empty strings, so only the MAC can collide with the next call.
            Assert.True(mes.SetAddressInfo("SN0001", "A4:5E:60:00:00:01", "", "", "", "", "", out error), error);
            Assert.False(mes.SetAddressInfo("SN0002", "A4:5E:60:00:00:01", "", "", "", "", "", out error));
            Assert.Contains("已被其他序列号使用", error);

            Assert.False(mes.SetAddressInfo("", "A4:5E:60:00:00:02", "", "", "", "", "", out error));
            // The exact message is compared, so changing its text breaks this assertion.
            Assert.Equal("SN不能为空", error);
        }

        [Fact]
        public void GetMEIOrNetCodeRange_GivesTheNextFreeSetOrTheSetOfTheGivenCode()
        {
            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            // Passing NETCODE NC0002 selects the set that owns that code. Here that is the second
            // set, whose IMEIs end in 21 to 24.
            Assert.True(mes.GetMEIOrNetCodeRange("SN0002", "", "NC0002", out info, out error), error);
            Assert.Equal("IMEI1:860000000000021^IMEI2:860000000000022^IMEI3:860000000000023^IMEI4:860000000000024^MEID:A0000000000002^NETCODE:NC0002^PSN:PSN0002^ID1:ID1-0002^ID2:ID2-0002^ID3:ID3-0002", info);

            // With neither IMEI nor netcode given, SN0001 gets the lowest free set (…11). It is
            // still free because SN0002 above chose its set by netcode.
            Assert.True(mes.GetMEIOrNetCodeRange("SN0001", "", "", out info, out error), error);
            Assert.StartsWith("IMEI1:860000000000011^", info);
            // SN0002 asks for an IMEI1 now held by SN0001 and is refused.
            Assert.False(mes.GetMEIOrNetCodeRange("SN0002", "860000000000011", "", out info, out error));
        }

        [Fact]
        public void SetIMEIInfo_RefusesAnImei1TakenByAnotherSn()
        {
            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            Assert.True(mes.SetIMEIInfo("SN0001", "860000000000011", "", "", "", "", "", "", "", "", out error), error);
            // SN0002 cannot store the IMEI1 already written on SN0001.
            Assert.False(mes.SetIMEIInfo("SN0002", "860000000000011", "", "", "", "", "", "", "", "", out error));
            Assert.Contains("已被其他序列号使用", error);
        }

        [Fact]
        public void GetMobileAllInfo_GivesEveryCodeOnTheSnAsJson_AlsoByItsImei1()
        {
            Assert.True(mes.SetAddressInfo("SN0001", "A4:5E:60:00:00:01", "BT01", "", "", "", "", out error), error);
            Assert.True(mes.SetIMEIInfo("SN0001", "860000000000011", "860000000000012", "", "", "", "NC0001", "ID1", "", "", out error), error);

            // The lookup key here is the IMEI1 written above, not the SN, and it still finds
            // SN0001.
            Assert.True(mes.GetMobileAllInfo("860000000000011", out info, out error), error);
            // Only codes that hold a value appear in the JSON. The empty NETCARD, Code1-3 and the
            // remaining IMEI fields are left out, and the keys follow a fixed order.
            Assert.Equal("{\"SN\":\"SN0001\",\"MAC\":\"A4:5E:60:00:00:01\",\"BT\":\"BT01\",\"IMEI1\":\"860000000000011\",\"IMEI2\":\"860000000000012\",\"NETCODE\":\"NC0001\",\"ID1\":\"ID1\"}", info);

            Assert.False(mes.GetMobileAllInfo("SN9999", out info, out error));
            // An unknown key is reported with the key itself in the message.
            Assert.Equal("序列号SN9999不存在", error);
        }
    }
}
