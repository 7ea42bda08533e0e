// 替身: MES 网页登录服务的替身 (真服务无法获得), 在 127.0.0.1:8099 监听 POST /mes/mobile/login.action。
// 表单字段 username, password, master; employee 表中有此工号和密码时回答 {"erpaccount":"工号"},
// 否则回答 {"reason":"原因"}。由 stubs/start 构建并在后台启动。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using MySqlConnector;

namespace LoginService
{
    class Program
    {
        static void Main()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8099/mes/mobile/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Dictionary<string, string> answer = new Dictionary<string, string>();
                try
                {
                    Dictionary<string, string> form = new Dictionary<string, string>();
                    foreach (string pair in new StreamReader(context.Request.InputStream).ReadToEnd().Split('&'))
                    {
                        string[] field = pair.Split(new char[] { '=' }, 2);
                        if (field.Length == 2)
                        {
                            form[field[0]] = Uri.UnescapeDataString(field[1].Replace('+', ' '));
                        }
                    }
                    using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Port=1521;User ID=N_MES;Password=<password>;Database=n_mes"))
                    {
                        connection.Open();
                        MySqlCommand command = new MySqlCommand("select count(1) from employee where em_code=@username and em_password=@password", connection);
                        command.Parameters.AddWithValue("@username", form["username"]);
                        command.Parameters.AddWithValue("@password", form["password"]);
                        if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                        {
                            answer["erpaccount"] = form["username"];
                        }
                        else
                        {
                            answer["reason"] = "用户名或密码错误";
                        }
                    }
                }
                catch (Exception ex)
                {
                    answer["reason"] = ex.Message;
                }
                byte[] data = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
