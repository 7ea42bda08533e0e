// 示例: 扮演测试站, 按名字调用 IMESHelper 的一个接口, 打印返回值和各输出参数。
// 用法: Example.exe <host> <Member> [args…]; string[,] 参数写作 item,v1,v2;item,v1
using System;
using System.Reflection;
using TalroNor;

namespace Example
{
    class Program
    {
        /// <summary>
        /// args[0] is the host given to MESHelper and args[1] the interface member, found by name
        /// alone. The following arguments fill the non-out parameters in order.
        /// </summary>
        static void Main(string[] args)
        {
            IMESHelper helper = new MESHelper(args[0]);
            MethodInfo method = typeof(IMESHelper).GetMethod(args[1]);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            int next = 2;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                {
                    continue;
                }
                // Out parameters take no argument, so next moves only here. A missing argument
                // becomes an empty string.
                string arg = next < args.Length ? args[next++] : "";
                if (parameters[i].ParameterType != typeof(string[,]))
                {
                    values[i] = arg;
                    continue;
                }
                string[] rows = arg.Split(';');
                // Each row gets 200 columns. For "a,1,2;b,3", row 0 fills cells 0-2 and row 1
                // fills cells 0-1, and the rest stay null. A row with more than 200 cells throws.
                string[,] table = new string[rows.Length, 200];
                for (int r = 0; r < rows.Length; r++)
                {
                    string[] cells = rows[r].Split(',');
                    for (int c = 0; c < cells.Length; c++)
                    {
                        table[r, c] = cells[c];
                    }
                }
                values[i] = table;
            }
            // Invoke writes the out results back into values, which the loop below prints by
            // parameter name.
            Console.WriteLine(method.Invoke(helper, values));
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].IsOut)
                {
                    Console.WriteLine(parameters[i].Name + ": " + values[i]);
                }
            }
        }
    }
}
