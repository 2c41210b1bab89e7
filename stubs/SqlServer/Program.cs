// A stand-in for Microsoft SQL Server, which cannot be had here (README): it keeps its databases in
// memory, takes TDS on 127.0.0.1 and runs the T-SQL that the project and the seed use.
// Usage: SqlServer <port> <seed.sql> [more.sql ...]
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

if (args.Length < 1 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> [seed.sql ...]");
    return 2;
}

var server = new Server();
var seed = new Session(server);
foreach (var file in args.Skip(1))
{
    try
    {
        seed.Execute(File.ReadAllText(file));
    }
    catch (SqlError e)
    {
        Console.Error.WriteLine($"{file}: error {e.Number}: {e.Message}");
        return 1;
    }
}

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1,{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() =>
    {
        try { new TdsConnection(server, client).Run(); }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }) { IsBackground = true }.Start();
}
