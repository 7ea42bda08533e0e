using Xunit;

namespace TalroNor.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// A new instance per test reloads the sample data and creates the helper.
        /// </summary>
        readonly MESHelper mes = Sample.Reset();

        [Fact]
        public void CheckUserAndResourcePassed_SignsInTheAdminAndTheOperatorAtTheirResources()
        {
            string error;
            // Each user passes only at a resource of their own group: ADMIN at RES-FT, OP01 at
            // RES-PCBA.
            Assert.True(mes.CheckUserAndResourcePassed("ADMIN", "RES-FT", "admin123", out error), error);
            Assert.True(mes.CheckUserAndResourcePassed("OP01", "RES-PCBA", "op123", out error), error);
        }

        [Fact]
        public void CheckUserAndResourcePassed_RefusesAWrongPasswordWithTheServicesReason()
        {
            string error;
            Assert.False(mes.CheckUserAndResourcePassed("OP01", "RES-PCBA", "wrong", out error));
            Assert.Contains("用户名或密码错误", error);
        }

        [Fact]
        public void CheckUserAndResourcePassed_RefusesAResourceOutsideTheGroupOrUnaudited()
        {
            string error;
            // OP01 has the right password but RES-FT is outside its group.
            Assert.False(mes.CheckUserAndResourcePassed("OP01", "RES-FT", "op123", out error));
            Assert.Equal("用户不处于当前资源所属分组!", error);

            // RES-OLD exists in the sample data but is refused as unaudited, even for ADMIN.
            Assert.False(mes.CheckUserAndResourcePassed("ADMIN", "RES-OLD", "admin123", out error));
            Assert.Equal("岗位资源编号错误或者未审核！", error);
        }

        [Fact]
        public void CheckUserAndResourcePassed_RefusesAnEmptyField()
        {
            string error;
            // An empty resource alone is enough to be refused before any lookup result is given.
            Assert.False(mes.CheckUserAndResourcePassed("ADMIN", "", "admin123", out error));
            Assert.Equal("用户名,密码,岗位资源必须填写", error);
        }
    }
}
