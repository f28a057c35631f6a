/*
 * Lets this namespace's ciphers run through a BouncyCastle buffered cipher that a subclass
 * supplies: Init converts the key and IV parameters to BouncyCastle types, then each DoFinal
 * processes a whole input in one call.
 */
namespace Crypto
{
	/// <summary>
	/// a wrapper for block ciphers that processes whole inputs; the BouncyCastle.Cryptography
	/// package's buffered cipher does the work.
	/// </summary>
	public class BufferedBlockCipher
	{
		private readonly Org.BouncyCastle.Crypto.IBufferedCipher cipher;

		protected BufferedBlockCipher(
			Org.BouncyCastle.Crypto.IBufferedCipher cipher)
		{
			this.cipher = cipher;
		}

		public virtual void Init(
			bool				forEncryption,
			ICipherParameters	parameters)
		{
			cipher.Init(forEncryption, ToBouncyCastle(parameters));
		}

		public byte[] DoFinal(
			byte[] input)
		{
			return cipher.DoFinal(input);
		}

		public byte[] DoFinal(
			byte[]	input,
			int		inOff,
			int		length)
		{
			return cipher.DoFinal(input, inOff, length);
		}

		private static Org.BouncyCastle.Crypto.ICipherParameters ToBouncyCastle(
			ICipherParameters parameters)
		{
			// An IV wrapper is converted recursively, so its inner key converts too; anything else
			// is cast to KeyParameter and only its key bytes are passed on.
			ParametersWithIV withIV = parameters as ParametersWithIV;
			if (withIV != null)
				return new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV(ToBouncyCastle(withIV.Parameters), withIV.GetIV());

			return new Org.BouncyCastle.Crypto.Parameters.KeyParameter(((KeyParameter) parameters).GetKey());
		}
	}
}
