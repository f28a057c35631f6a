namespace Crypto
{
	/// <summary>
	/// a class that provides a basic DES engine.
	/// </summary>
	public class DesEngine
		: IBlockCipher
	{
		private readonly Org.BouncyCastle.Crypto.IBlockCipher engine = new Org.BouncyCastle.Crypto.Engines.DesEngine();

		Org.BouncyCastle.Crypto.IBlockCipher IBlockCipher.Engine
		{
			get { return engine; }
		}
	}
}
