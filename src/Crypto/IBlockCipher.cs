namespace Crypto
{
	/// <summary>
	/// a block cipher; the BouncyCastle.Cryptography package's engine does the work.
	/// </summary>
	public interface IBlockCipher
	{
		internal Org.BouncyCastle.Crypto.IBlockCipher Engine { get; }
	}
}
