// Stand-in for SQL Server: starts the TDS server on 127.0.0.1 with the project's schema.
using System;
using System.Threading;

namespace SqlServerStub
{
    public class Program
    {
        /// <summary>
        /// 参数：表结构脚本 [端口，默认 1433]
        /// </summary>
        public static void Main(string[] args)
        {
            TdsServer server = new TdsServer(args.Length > 1 ? int.Parse(args[1]) : 1433, args[0]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.nPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
