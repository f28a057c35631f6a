namespace Crypto
{
	/// <summary>
	/// implements Cipher-Block-Chaining (CBC) mode on top of a simple cipher.
	/// </summary>
	public class CbcBlockCipher
		: IBlockCipher
	{
		private readonly Org.BouncyCastle.Crypto.IBlockCipher engine;

		public CbcBlockCipher(
			IBlockCipher cipher)
		{
			engine = new Org.BouncyCastle.Crypto.Modes.CbcBlockCipher(cipher.Engine);
		}

		Org.BouncyCastle.Crypto.IBlockCipher IBlockCipher.Engine
		{
			get { return engine; }
		}
	}
}
