/*
 * Tests the read-only lookups of MESHelper (order software version, serial by board barcode, order
 * by serial) and SetTestDetail, which writes test rows. Every test starts from freshly reloaded
 * sample data. The written rows are read back through Sample.Query.
 */
using System.Data;
using Xunit;

namespace TalroNor.Tests
{
    public class QueryJobTests
    {
        readonly MESHelper mes = Sample.Reset();

        [Fact]
        public void GetSoftVersion_GivesTheOrdersVersion_AndRefusesAnUnknownOrder()
        {
            string version, error;
            // The version is read from the order; MO-0001 carries V1.0.3 in the sample data.
            Assert.True(mes.GetSoftVersion("MO-0001", out version, out error));
            Assert.Equal("V1.0.3", version);

            Assert.False(mes.GetSoftVersion("MO-9999", out version, out error));
            Assert.Equal("工单号MO-9999不存在", error);
        }

        [Fact]
        public void GetInfoByMaterial_GivesTheSnBoundToTheBarcode()
        {
            string sn, error;
            // The sample data binds board barcode PCBA0001 to SN0001.
            Assert.True(mes.GetInfoByMaterial("PCBA0001", out sn, out error));
            Assert.Equal("SN0001", sn);
        }

        [Fact]
        public void GetInfoByMaterial_RefusesAnUnknownOrEmptyBarcode()
        {
            string sn, error;
            Assert.False(mes.GetInfoByMaterial("PCBA9999", out sn, out error));
            Assert.Equal("主板SN未查询到关联信息", error);

            // An empty barcode gets its own message, separate from the not-found case above.
            Assert.False(mes.GetInfoByMaterial("", out sn, out error));
            Assert.Equal("主板SN不能为空", error);
        }

        [Fact]
        public void GetRcardMOInfo_GivesTheSnsOrder_AndRefusesAnEmptyOrUnknownSn()
        {
            string mo, error;
            Assert.True(mes.GetRcardMOInfo("SN0001", out mo, out error));
            Assert.Equal("MO-0001", mo);

            // An empty SN and an SN of no order give different exact messages.
            Assert.False(mes.GetRcardMOInfo("", out mo, out error));
            Assert.Equal("SN不能为空", error);

            Assert.False(mes.GetRcardMOInfo("SN9999", out mo, out error));
            Assert.Equal("序列号:SN9999 未归属工单", error);
        }

        [Fact]
        public void SetTestDetail_WritesEachRowWithItsItems()
        {
            // The 200 columns mirror what the example program builds. Column 0 is the item name
            // and the following columns hold its values; unused cells stay null.
            string[,] detail = new string[2, 200];
            detail[0, 0] = "电量";
            detail[0, 1] = "3.9";
            detail[0, 2] = "4.1";
            detail[1, 0] = "配件";
            detail[1, 1] = "OK";
            string error;
            // 179 and RES-PCBA are passed as the second and third arguments; 179 is stored in
            // STD_CLASS.
            Assert.True(mes.SetTestDetail("SN0001", "179", "RES-PCBA", detail, out error));

            // Ordering by STD_ID keeps the rows in the order the detail rows were written.
            DataTable rows = Sample.Query("select STD_MAKECODE,STD_CLASS,STD_ITEMNAME,STD_ITEM1,STD_ITEM2 from MES_TEST where STD_SN='SN0001' order by STD_ID");
            Assert.Equal(2, rows.Rows.Count);
            // STD_MAKECODE holds MO-0001 although no order was passed; it comes from the SN's
            // order.
            Assert.Equal(new object[] { "MO-0001", "179", "电量", "3.9", "4.1" }, rows.Rows[0].ItemArray);
            Assert.Equal("配件", rows.Rows[1]["STD_ITEMNAME"]);
            Assert.Equal("OK", rows.Rows[1]["STD_ITEM1"]);
        }
    }
}
