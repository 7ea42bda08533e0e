/*
 * Tests how a serial moves along the MO-0001 route: the S-PCBA step at RES-PCBA, then the step at
 * RES-FT. GoMo enters an SN, CheckRoutePassed allows only its next step, and SetPcbaData or
 * SetMobileData record a result. An OK result moves the SN on; an NG result writes one makebad row
 * per code. In these tests ms_status reads 0 while the SN is in work, 2 once finished and 3 after
 * an NG. Each test starts from freshly reloaded sample data.
 */
using Xunit;

namespace TalroNor.Tests
{
    public class RouteTests
    {
        readonly MESHelper mes = Sample.Reset();
        string error;

        [Fact]
        public void GoMo_EntersANewSnIntoTheOrderAtTheFirstStep()
        {
            // GoMo must name the resource of the first step, RES-PCBA.
            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);

            string mo;
            Assert.True(mes.GetRcardMOInfo("SN0002", out mo, out error));
            Assert.Equal("MO-0001", mo);
            Assert.True(mes.CheckRoutePassed("SN0002", "RES-PCBA", out error), error);
        }

        [Fact]
        public void GoMo_RefusesAnSnOfAnotherOrderOrAtTheSecondStep()
        {
            // SN0001 already belongs to MO-0001, and the refusal names that order.
            Assert.False(mes.GoMo("MO-0002", "SN0001", "RES-PCBA", out error));
            Assert.Contains("MO-0001", error);

            Assert.False(mes.GoMo("MO-0001", "SN0002", "RES-FT", out error));
            // Entering at the second step is refused and leaves no makeserial row behind.
            Assert.Equal(0, Sample.Query("select 1 from makeserial where ms_sncode='SN0002'").Rows.Count);
        }

        [Fact]
        public void CheckRoutePassed_PassesTheNextStepOnly()
        {
            Assert.True(mes.CheckRoutePassed("SN0001", "RES-PCBA", out error), error);

            Assert.False(mes.CheckRoutePassed("SN0001", "RES-FT", out error));
            // The refusal names the SN and the step it must go to next.
            Assert.Equal("当前序列号SN0001下一工序S-PCBA", error);
        }

        [Fact]
        public void SetPcbaData_OkMovesTheSnThroughTheCraftUntilItIsFinished()
        {
            // The board barcode is accepted in place of the SN; PCBA0001 resolves to SN0001.
            Assert.True(mes.SetPcbaData("PCBA0001", "RES-PCBA", "OP01", "OK", "", out error), error);
            Assert.True(mes.CheckRoutePassed("SN0001", "RES-FT", out error), error);

            Assert.True(mes.SetPcbaData("SN0001", "RES-FT", "OP01", "OK", "", out error), error);
            // The boxed value must be a double equal to 2. Assert.Equal compares as object here,
            // so an int or decimal 2 would fail.
            Assert.Equal(2.0, Sample.Query("select ms_status from makeserial where ms_sncode='SN0001'").Rows[0][0]);
            Assert.False(mes.CheckRoutePassed("SN0001", "RES-FT", out error));
            // A finished SN passes no step, not even the last one.
            Assert.Contains("已完工", error);
        }

        [Fact]
        public void SetPcbaData_RefusesNgWithoutBadCodeOrAnotherStep()
        {
            Assert.False(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "NG", "", out error));
            Assert.Equal("测试结果为NG时必须传递不良代码", error);

            Assert.False(mes.SetPcbaData("SN0001", "RES-FT", "OP01", "OK", "", out error));
            // A result at the wrong step is refused and the status stays 0.
            Assert.Equal(0.0, Sample.Query("select ms_status from makeserial where ms_sncode='SN0001'").Rows[0][0]);
        }

        [Fact]
        public void SetPcbaData_NgWritesABadRowPerCode_ThenARetestOkMovesOnAndClearsThem()
        {
            // E01,E02 is split on commas into one open (status 0) makebad row per code, and the SN
            // goes to status 3.
            Assert.True(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "NG", "E01,E02", out error), error);
            Assert.Equal(2, Sample.Query("select 1 from makebad where mb_sncode='SN0001' and mb_badcode in ('E01','E02') and mb_status=0").Rows.Count);
            Assert.Equal(3.0, Sample.Query("select ms_status from makeserial where ms_sncode='SN0001'").Rows[0][0]);

            // After an NG the SN may be tested again at the same step.
            Assert.True(mes.CheckRoutePassed("SN0001", "RES-PCBA", out error), error);
            Assert.True(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "OK", "", out error), error);
            // The OK retest closes every open makebad and makebadcount row.
            Assert.Equal(0, Sample.Query("select 1 from makebad where mb_status=0").Rows.Count);
            Assert.Equal(0, Sample.Query("select 1 from makebadcount where mbc_status=0").Rows.Count);
            Assert.True(mes.CheckRoutePassed("SN0001", "RES-FT", out error), error);
        }

        [Fact]
        public void CheckRoutePassed_SendsTheSnToRepairAfterThreeNgsInARow()
        {
            // Counts the open database sessions of user N_MES. This includes the one static
            // connection Sample keeps open.
            string sessions = "select count(*) from information_schema.processlist where user='N_MES'";
            Assert.True(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "NG", "E01", out error), error);
            // The baseline is taken after the first NG, so any connection that first call opened
            // is already counted.
            object opened = Sample.Query(sessions).Rows[0][0];
            for (int i = 1; i < 3; i++)
            {
                Assert.True(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "NG", "E01", out error), error);
            }
            // The two further NG calls must leave the session count unchanged, so repeated results
            // do not pile up open connections.
            Assert.Equal(opened, Sample.Query(sessions).Rows[0][0]);
            Assert.False(mes.CheckRoutePassed("SN0001", "RES-PCBA", out error));
            // After three NGs in a row at S-PCBA the SN is sent to repair.
            Assert.Equal("S-PCBA连续三次测试不良，请进行维修", error);

            // A fourth NG is still recorded, and the SN remains blocked from the step.
            Assert.True(mes.SetPcbaData("SN0001", "RES-PCBA", "OP01", "NG", "E01", out error), error);
            Assert.False(mes.CheckRoutePassed("SN0001", "RES-PCBA", out error));
        }

        [Fact]
        public void SetMobileData_ChangesTheSn_WhichIsFoundUnderBothNames()
        {
            // SN0001 is the old serial (TSN), renamed to SN1001 at RES-PCBA with an OK result.
            Assert.True(mes.SetMobileData("SN0001", "SN1001", "RES-PCBA", "OP01", "OK", "", "", out error), error);

            string mo;
            // The old serial still resolves to the order after the change.
            Assert.True(mes.GetRcardMOInfo("SN0001", out mo, out error));
            Assert.Equal("MO-0001", mo);
            Assert.True(mes.GetRcardMOInfo("SN1001", out mo, out error));
            Assert.Equal("MO-0001", mo);
            // The OK moved the SN on, so under its new name its next step is RES-FT.
            Assert.True(mes.CheckRoutePassed("SN1001", "RES-FT", out error), error);
        }

        [Fact]
        public void SetMobileData_RefusesAnEmptyTsnOrAnSnInUse()
        {
            Assert.False(mes.SetMobileData("", "SN1001", "RES-PCBA", "OP01", "OK", "", "", out error));
            Assert.Equal("TSN不能为空", error);

            Assert.True(mes.GoMo("MO-0001", "SN0002", "RES-PCBA", out error), error);
            // The new serial is refused when another SN already holds it; the message names that
            // SN.
            Assert.False(mes.SetMobileData("SN0001", "SN0002", "RES-PCBA", "OP01", "OK", "", "", out error));
            Assert.Contains("SN0002", error);
        }
    }
}
