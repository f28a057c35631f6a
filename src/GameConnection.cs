/// <summary>
/// A connection to the game server over GameSocket, flushed by ConnectionManager while open.
/// Nothing in the game opens one, so it holds no messages of its own to send.
/// </summary>
public class GameConnection
{
    public bool IsClosed { get; private set; }

    public void Flush(bool force)
    {
    }
}
