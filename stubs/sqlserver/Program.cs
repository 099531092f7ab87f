// SQL Server's stand-in: a TDS listener that hands each request on to MariaDB.
// Usage: dotnet SqlServerStub.dll <listenPort> <mariadbPort>   (both on 127.0.0.1)
using System.Net;
using System.Net.Sockets;

namespace SqlServerStub;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || !int.TryParse(args[0], out int listenPort) || !int.TryParse(args[1], out int mariadbPort))
        {
            Console.Error.WriteLine("usage: SqlServerStub <listenPort> <mariadbPort>");
            return 2;
        }
        var listener = new TcpListener(IPAddress.Loopback, listenPort);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{listenPort}, MariaDB at 127.0.0.1:{mariadbPort}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            // one long-running task per TDS connection
            Task.Factory.StartNew(() => new Session(client, mariadbPort).Run(), TaskCreationOptions.LongRunning);
        }
    }
}
