using System;

namespace ICSharpCode.SharpZipLib
{
	/// <summary>
	/// This exception is used to indicate that there is a problem
	/// with a Zip archive.
	/// </summary>
	
	/// <remarks>
	/// Thrown during reading when errors are detected that indicate 
	/// that the archive is corrupted.
	/// </remarks>
	/// <remarks>
	/// Constructors for ZipException.
	/// </remarks>
	public class ZipException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"></see> class.
		/// </summary>
		public ZipException() : base() 
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipException"></see> class with a specified error messsage.
		/// </summary>
		public ZipException(string msg) : base(msg) 
		{
		}
	}
}
