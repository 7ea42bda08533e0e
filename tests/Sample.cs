using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Xunit;

// 各测试共用一个数据库, 逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalroNor.Tests
{
    /// <summary>
    /// 把数据库替身恢复为 stubs/db/sample.sql 的样例数据, 并查询测试留下的行
    /// </summary>
    static class Sample
    {
        static readonly OracleConnection Connection = new OracleConnection("Data Source=127.0.0.1/orcl;User ID=N_MES;Password=<password>;");

        static Sample()
        {
            Connection.Open();
        }

        public static MESHelper Reset()
        {
            // The path climbs four levels from the output folder, for example bin/Debug/net48/ up
            // to the repository root.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/db/sample.sql");
            // The whole script runs as one command.
            new OracleCommand(File.ReadAllText(file), Connection).ExecuteNonQuery();
            return new MESHelper("127.0.0.1");
        }

        public static DataTable Query(string sql)
        {
            DataTable table = new DataTable();
            new OracleDataAdapter(new OracleCommand(sql, Connection)).Fill(table);
            return table;
        }
    }
}
