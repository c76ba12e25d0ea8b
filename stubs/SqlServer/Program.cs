// Stand-in for SQL Server: listens for TDS on 127.0.0.1:1433 and hands every statement to MariaDB.
// Usage: dotnet SqlServer.dll "<MySqlConnector connection string of the MariaDB server>"
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static void Main(string[] args)
    {
        string mariaDb = args.Length > 0 ? args[0] : "Server=127.0.0.1;Port=3307;User ID=root";
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client, mariaDb).Run()) { IsBackground = true }.Start();
        }
    }
}
