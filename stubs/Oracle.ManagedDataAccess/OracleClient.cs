// 替身: Oracle 托管客户端 (ODP.NET, Oracle.ManagedDataAccess.Client) 的替身。
// net48 版未在包源中提供, 也没有 Oracle 服务器可用; 本程序集只给出 MESHelper 调用的成员,
// 交给 MySqlConnector 连接 stubs/start 启动的 MariaDB (Oracle 模式)。
// User ID 即数据库名 (小写); :name 绑定变量换成 MySqlConnector 参数; 存储过程参数按位置绑定。
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType { Varchar2 }

    public class OracleException : Exception
    {
        public OracleException(MySqlException inner) : base(inner.Message, inner) { }

        internal static T Wrap<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (MySqlException ex)
            {
                throw new OracleException(ex);
            }
        }
    }

    public class OracleConnection
    {
        internal readonly MySqlConnection Inner;

        /// <summary>
        /// Data Source 支持 (DESCRIPTION=…(HOST=h)(PORT=p)…) 与 h[:p]/service 两种写法, 端口默认 1521
        /// </summary>
        public OracleConnection(string connectionString)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            foreach (string pair in connectionString.Split(';'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? "" : pair.Substring(0, eq).Trim().ToLowerInvariant();
                string value = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
                if (key == "data source")
                {
                    Match m = Regex.Match(value, value.StartsWith("(") ? @"HOST=([^)]+)\)(?:\(PORT=(\d+))?" : @"^([^:/]+)(?::(\d+))?", RegexOptions.IgnoreCase);
                    builder.Server = m.Groups[1].Value;
                    builder.Port = m.Groups[2].Success ? uint.Parse(m.Groups[2].Value) : 1521;
                }
                else if (key == "user id")
                {
                    builder.UserID = value;
                    builder.Database = value.ToLowerInvariant();
                }
                else if (key == "password")
                {
                    builder.Password = value;
                }
            }
            Inner = new MySqlConnection(builder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            OracleException.Wrap(() => { Inner.Open(); return 0; });
        }

        public void Close()
        {
            Inner.Close();
        }

        public OracleTransaction BeginTransaction(IsolationLevel level)
        {
            return new OracleTransaction(OracleException.Wrap(() => Inner.BeginTransaction(level)));
        }
    }

    public class OracleTransaction
    {
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(MySqlTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            OracleException.Wrap(() => { Inner.Commit(); return 0; });
        }

        public void Rollback()
        {
            OracleException.Wrap(() => { Inner.Rollback(); return 0; });
        }
    }

    public class OracleParameter
    {
        internal readonly MySqlParameter Inner;

        public OracleParameter(string name, object value)
        {
            Inner = new MySqlParameter(name, value);
        }

        public OracleParameter(string name, OracleDbType type, int size, object value, ParameterDirection direction)
        {
            // The type argument is ignored and every parameter becomes a MySQL VarChar, whereas
            // ODP.NET uses the OracleDbType given.
            Inner = new MySqlParameter(name, MySqlDbType.VarChar, size) { Value = value, Direction = direction };
        }

        public object Value
        {
            get { return Inner.Value; }
        }
    }

    public class OracleParameterCollection : List<OracleParameter>
    {
    }

    public class OracleCommand : IDisposable
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string commandText)
        {
            CommandText = commandText;
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        public OracleTransaction Transaction { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            // The statement list is handed to MySqlConnector, which runs several statements in one
            // command; ODP.NET runs one statement per command.
            return OracleException.Wrap(() => ToMySql().ExecuteNonQuery());
        }

        internal MySqlCommand ToMySql()
        {
            MySqlCommand command = new MySqlCommand(CommandText, Connection.Inner, Transaction == null ? null : Transaction.Inner);
            command.CommandType = CommandType;
            if (CommandType == CommandType.StoredProcedure)
            {
                // 与 ODP.NET 默认一致: 按位置绑定, 参数名取存储过程自己的
                MySqlCommand names = new MySqlCommand("select parameter_name from information_schema.parameters where specific_schema=database() and specific_name=@name order by ordinal_position", Connection.Inner);
                names.Parameters.AddWithValue("@name", CommandText);
                using (MySqlDataReader reader = names.ExecuteReader())
                {
                    for (int i = 0; reader.Read() && i < Parameters.Count; i++)
                    {
                        Parameters[i].Inner.ParameterName = reader.GetString(0);
                    }
                }
            }
            // Text commands here bind by name, each :name rewritten to @name, whereas ODP.NET
            // binds by position unless BindByName is set.
            foreach (OracleParameter parameter in Parameters)
            {
                command.CommandText = Regex.Replace(command.CommandText, ":" + parameter.Inner.ParameterName + @"\b", "@" + parameter.Inner.ParameterName);
                command.Parameters.Add(parameter.Inner);
            }
            return command;
        }

        /// <summary>
        /// Dispose does nothing here; the ODP.NET command releases its resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable dataTable)
        {
            return OracleException.Wrap(() => new MySqlDataAdapter(SelectCommand.ToMySql()).Fill(dataTable));
        }

        public void Dispose()
        {
        }
    }
}
