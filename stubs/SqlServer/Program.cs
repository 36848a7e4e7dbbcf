// Replacement for SQL Server, for tests and runs on this machine: a small TDS server on 127.0.0.1 that keeps the
// tables of src/Database/DorvaRen.sql in memory and does what each of its stored procedures does.
// Usage: SqlServer <port> <path to DorvaRen.sql>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerReplacement
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string script = args.Length > 1 ? args[1] : Path.Combine("src", "Database", "DorvaRen.sql");
            Database database = new Database(File.ReadAllText(script));

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server replacement listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, database).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
