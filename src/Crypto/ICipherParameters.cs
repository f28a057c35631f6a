namespace Crypto
{
	/// <summary>
	/// all parameter classes implement this.
	/// </summary>
	public interface ICipherParameters
	{
	}
}
