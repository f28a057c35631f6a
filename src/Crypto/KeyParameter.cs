/*
 * Holds a private copy of a key: both constructors copy the caller's bytes, and GetKey returns a
 * fresh clone, so neither side can change the stored key later.
 */
using System;

namespace Crypto
{
	public class KeyParameter
		: ICipherParameters
	{
		private readonly byte[] key;

		public KeyParameter(
			byte[] key)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			this.key = (byte[]) key.Clone();
		}

		public KeyParameter(
			byte[]	key,
			int		keyOff,
			int		keyLen)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (keyOff < 0 || keyOff > key.Length)
				throw new ArgumentOutOfRangeException("keyOff");
			// keyOff + keyLen must fit in the array; e.g. an 8-byte array allows offset 2 with a
			// length of up to 6.
			if (keyLen < 0 || (keyOff + keyLen) > key.Length)
				throw new ArgumentOutOfRangeException("keyLen");

			this.key = new byte[keyLen];
			Array.Copy(key, keyOff, this.key, 0, keyLen);
		}

		public byte[] GetKey()
		{
			return (byte[]) key.Clone();
		}
	}
}
