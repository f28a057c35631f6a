/// <summary>
/// An object kept by Pool&lt;T&gt;: Reset clears it before it goes back to the pool.
/// </summary>
public interface IReusable
{
    void Reset();
}
