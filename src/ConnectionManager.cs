/*
 * Keeps one scene-persistent manager that owns a static game socket. While a connection is open,
 * it flushes it every FLUSH_INTERVAL seconds. While there is none, it pings the server every
 * PING_INTERVAL seconds and shows the latest round-trip time on screen.
 */
using UnityEngine;
using System.Net;

public class ConnectionManager : MonoBehaviour
{
    private static GameSocket msSocket;
    private static GameConnection msConnection = null;
    private static ConnectionManager msInstance;
    private float mTimeToFlush = 0;
    private float mTimeToPing = 0;
    private int mRTT = -1;

    private IPEndPoint mServerAddress = new IPEndPoint(IPAddress.Parse("203.0.113.10"), 13888);

    public static readonly int BUFFER_SIZE = 2048;
    public static readonly float FLUSH_INTERVAL = .1f;
	public static readonly float PING_INTERVAL = 2.5f;


    void Awake()
    {
        // A second copy destroys its own game object, so only the first instance runs Update.
        if (msInstance != null)
        {
            Destroy(gameObject);
            return;
        }

        msInstance = this;
        DontDestroyOnLoad(this);

        msSocket = new GameSocket();


    }
    void Update()
    {
        if (msInstance != this)
        {
            return;
        }

        if (msSocket != null)
        {
            msSocket.ClearQueues();
        }
        
        // Both timers count down every frame, so a timer that went below zero while its branch was
        // idle fires on the first frame that branch runs.
        mTimeToFlush -= Time.deltaTime;
        mTimeToPing -= Time.deltaTime;
        
        if (msConnection != null)
        {
            if (msConnection.IsClosed)
            {
                // Dropping a closed connection switches the manager back to pinging on the next
                // frame.
                msConnection = null;
            }
            else if (mTimeToFlush <= 0)
            {
                msConnection.Flush(false);
                mTimeToFlush = FLUSH_INTERVAL;
            }
        }
        else if (msSocket != null)
        {
            if (mTimeToPing <= 0)
            {
                msSocket.Ping(mServerAddress);
                mTimeToPing = PING_INTERVAL;
            }
            
            int newRTT = msSocket.GetPingRTT(mServerAddress);
            // -1 means no reading yet, so the last known RTT is kept until a new one arrives.
            if (newRTT != -1)
            {
                mRTT = newRTT;
            }
        }
    }
    void OnGUI()
    {
        if (mRTT != -1)
        {
            GUI.Label(new Rect(Screen.width * .5f - 35, 0, 70, 50), "RTT: " + mRTT);
        }
    }
}
