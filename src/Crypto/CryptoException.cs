using System;

namespace Crypto
{
	/// <summary>
	/// the foundation class for the exceptions thrown by the crypto packages.
	/// </summary>
	public class CryptoException
		: Exception
	{
		/// <summary>
		/// base constructor.
		/// </summary>
		public CryptoException()
			: base() { }

		/// <summary>
		/// create a CryptoException with the given message.
		/// </summary>
		/// <param name="message">message to be associated with this CryptoException.</param>
		public CryptoException(
			string	message)
			: base(message) { }

		/// <summary>
		/// create a CryptoException with the given message and root cause.
		/// </summary>
		/// <param name="message">the message to be associated with this CryptoException.</param>
		/// <param name="exception">the exception that was the cause of this one to be thrown.</param>
		public CryptoException(
			string		message,
			Exception	exception)
			: base(message, exception) { }
	}

	/**
	* this exception is thrown if a buffer that is meant to have output
	* copied into it turns out to be too short, or if we've been given 
	* insufficient input. In general this exception will Get thrown rather
	* than an ArrayOutOfBounds exception.
	*/
	public class DataLengthException
		: CryptoException
	{
		/// <summary>
		/// base constructor.
		/// </summary>
		public DataLengthException()
			: base() { }

		/// <summary>
		/// create a DataLengthException with the given message.
		/// </summary>
		/// <param name="message">message to be associated with this DataLengthException.</param>
		public DataLengthException(
			string	message)
			: base(message) { }

		/// <summary>
		/// create a DataLengthException with the given message and root
		/// cause.
		/// </summary>
		/// <param name="message">the message to be associated with this DataLengthException.</param>
		/// <param name="exception">the exception that was the cause of this one to be thrown.</param>
		public DataLengthException(
			string		message, 
			Exception	exception)
			: base(message, exception) { }
	}
}
