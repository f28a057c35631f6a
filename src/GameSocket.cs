using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// The game's own UDP client. Datagrams go to the game server named by the GAME_SERVER setting
/// ("ip:port", default 127.0.0.1:13888) in place of the address the caller names.
/// </summary>
public class GameSocket
{
    private static readonly byte PING = 1;

    private readonly Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    private readonly IPEndPoint mServer = IPEndPoint.Parse(Environment.GetEnvironmentVariable("GAME_SERVER") ?? "127.0.0.1:13888");
    private readonly byte[] mBuffer = new byte[ConnectionManager.BUFFER_SIZE];
    private int mPingRTT = -1;

    public GameSocket()
    {
        mSocket.Blocking = false;
        mSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
    }

    /// <summary>
    /// Takes in the datagrams that have arrived; the echo of a ping gives the round-trip time.
    /// </summary>
    public void ClearQueues()
    {
        try
        {
            while (mSocket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length = mSocket.ReceiveFrom(mBuffer, ref from);
                if (length == 9 && mBuffer[0] == PING)
                {
                    mPingRTT = (int) Stopwatch.GetElapsedTime(BitConverter.ToInt64(mBuffer, 1)).TotalMilliseconds;
                }
            }
        }
        catch (SocketException)
        {
            // the server is not there (e.g. port unreachable): no reply
        }
    }

    /// <summary>
    /// Sends a ping carrying its send time; the server echoes it back.
    /// </summary>
    public void Ping(IPEndPoint address)
    {
        byte[] ping = new byte[9];
        ping[0] = PING;
        BitConverter.GetBytes(Stopwatch.GetTimestamp()).CopyTo(ping, 1);
        try
        {
            mSocket.SendTo(ping, mServer);
        }
        catch (SocketException)
        {
        }
    }

    /// <summary>
    /// The last measured round-trip time in ms, or -1 while no reply has come.
    /// </summary>
    public int GetPingRTT(IPEndPoint address)
    {
        ClearQueues();
        return mPingRTT;
    }
}
