namespace Crypto
{
	/// <summary>
	/// a buffered block cipher with PKCS7 padding of the last block.
	/// </summary>
	public class PaddedBufferedBlockCipher
		: BufferedBlockCipher
	{
		public PaddedBufferedBlockCipher(
			IBlockCipher cipher)
			: base(new Org.BouncyCastle.Crypto.Paddings.PaddedBufferedBlockCipher(
				cipher.Engine as Org.BouncyCastle.Crypto.Modes.IBlockCipherMode
				?? new Org.BouncyCastle.Crypto.Modes.EcbBlockCipher(cipher.Engine)))
		{
		}
	}
}
