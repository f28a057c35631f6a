// Stands in for the game server that ConnectionManager pings (it names 203.0.113.10:13888): sends
// every UDP datagram back to its sender, on GAME_SERVER (default 127.0.0.1:13888; a port argument wins).
using System;
using System.Net;
using System.Net.Sockets;

public static class Program
{
    public static void Main(string[] args)
    {
        IPEndPoint address = IPEndPoint.Parse(Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:13888");
        if (args.Length > 0)
        {
            address.Port = int.Parse(args[0]);
        }
        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(address);
        Console.Error.WriteLine("Game server stand-in: echoing UDP pings on " + address);
        byte[] buffer = new byte[2048];
        while (true)
        {
            try
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = socket.ReceiveFrom(buffer, ref from);
                socket.SendTo(buffer, length, SocketFlags.None, from);
            }
            catch (SocketException)
            {
                // a client that went away (port unreachable): keep serving the others
            }
        }
    }
}
