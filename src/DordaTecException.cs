/*
 * Application exception types: DordaTecException carries an optional ErrorTypes value and
 * DordaTecInvalidCustomerException narrows it, while the security and user exceptions derive
 * directly from Exception.
 */
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Dynamic;

namespace DordaTec.Common
{
	public class DordaTecException : Exception
	{
    /// <summary>
    /// Left at the enum default when a constructor without errorType is used.
    /// </summary>
    private ErrorTypes _errorType;
		public ErrorTypes ErrorType { get { return _errorType; } }
		public DordaTecException() { }
		public DordaTecException(string message) : base(message) { }
		public DordaTecException(string message, Exception inner) : base(message, inner) { }
    public DordaTecException(string message, ErrorTypes errorType) : base(message)
    {
      _errorType = errorType;
    }
    public DordaTecException(string message, Exception inner, ErrorTypes errorType) : base(message, inner)
    {
      _errorType = errorType;
    }
  }

  /// <summary>
  /// Handlers for DordaTecException catch this too; its constructors take no inner exception or
  /// ErrorType.
  /// </summary>
  public class DordaTecInvalidCustomerException : DordaTecException
  {
		public DordaTecInvalidCustomerException() { }
		public DordaTecInvalidCustomerException(string message) : base(message) { }
	}

	/// <summary>
	/// Derives from Exception, not DordaTecException, so handlers catching DordaTecException do not
	/// catch it.
	/// </summary>
	public class DordaTecSecurityException : Exception
	{
		public DordaTecSecurityException() { }
		public DordaTecSecurityException(string message) : base(message) { }
		public DordaTecSecurityException(string message, Exception inner) : base(message, inner) { }
	}

	public class DordaTecUserException : Exception
	{
		public DordaTecUserException() { }

		/// <summary>
		/// Appends the ID in parentheses and stores it as HResult, so (42, "Bad input") gives the
		/// message "Bad input (42)" and HResult 42.
		/// </summary>
		public DordaTecUserException(int errorID, string message) : base(string.Format("{0} ({1})", message, errorID))
		{
			base.HResult = errorID;
		}
	}
}
