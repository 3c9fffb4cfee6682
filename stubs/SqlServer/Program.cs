// Stands in for SQL Server: listens on 127.0.0.1, speaks the part of TDS 7.4 that SqlClient and LINQ to SQL use here
// (prelogin without encryption, login, RPC by name and sp_executesql, transactions) and runs every statement on SQLite in one file.
// Usage: SqlServerStandIn PORT DATABASE_FILE SCHEMA_FOLDER
// The schema folder's *.sql files run at start; a stored procedure NAME runs StoredProcedures/NAME.sql with the call's
// parameters bound by name, and an output parameter gets the same-named column of the last row it returns.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                foreach (string file in Directory.GetFiles(args[2], "*.sql"))
                {
                    new SqliteCommand(File.ReadAllText(file), connection).ExecuteNonQuery();
                }
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            while (true)
            {
                Session session = new Session(listener.AcceptTcpClient(), connectionString, args[2]);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
