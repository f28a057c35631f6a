/*
 * Checks that the game shows an "RTT: n" text while its server answers and none when nothing
 * listens. A task on a loopback UDP socket sends every datagram it receives back to its sender.
 * RttAfterFrames points the GAME_SERVER environment variable at that address, starts the game
 * fresh, and polls the shown texts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void RoundTripTimeShowsWhileTheServerAnswers()
    {
        // Port 0 lets the system pick a free loopback port. The test reads the chosen port back
        // from LocalEndPoint.
        using (UdpClient echo = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        using (CancellationTokenSource stop = new CancellationTokenSource())
        {
            Task pump = Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        // Waits for a datagram and sends it back to whoever sent it. Cancelling
                        // ends the loop through the caught OperationCanceledException.
                        UdpReceiveResult r = await echo.ReceiveAsync(stop.Token);
                        await echo.SendAsync(r.Buffer, r.RemoteEndPoint, stop.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            });
            try
            {
                string rtt = RttAfterFrames(echo.Client.LocalEndPoint.ToString());
                Assert.NotNull(rtt);
                // Substring(5) drops the five characters of "RTT: ", so "RTT: 12" parses to 12.
                Assert.True(int.Parse(rtt.Substring(5)) >= 0, rtt);
            }
            finally
            {
                stop.Cancel();
                // Waits up to one second for the echo loop to stop before the socket is disposed.
                pump.Wait(1000);
            }
        }
        TestGame.NoExceptions();
    }

    [Fact]
    public void NoRoundTripTimeWithNothingListening()
    {
        string address;
        using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            // The socket is closed after its address is read, so nothing listens there when the
            // game starts.
            address = probe.Client.LocalEndPoint.ToString();
        }
        Assert.Null(RttAfterFrames(address));
        TestGame.NoExceptions();
    }

    // Starts against that server and runs up to 5 s of frames; the "RTT: n" text once shown, or null.
    static string RttAfterFrames(string server)
    {
        string old = Environment.GetEnvironmentVariable("GAME_SERVER");
        Environment.SetEnvironmentVariable("GAME_SERVER", server);
        try
        {
            TestGame.Fresh();
            // 50 rounds of 6 frames plus a 20 ms sleep. The sleeps give the echo real time to
            // answer between frames.
            for (int i = 0; i < 50; i++)
            {
                Host.Frames(6);
                string rtt = Host.Texts().Find(t => t.StartsWith("RTT: "));
                if (rtt != null)
                {
                    return rtt;
                }
                Thread.Sleep(20);
            }
            return null;
        }
        finally
        {
            // Restores the variable so later tests see their own setting.
            Environment.SetEnvironmentVariable("GAME_SERVER", old);
        }
    }
}
