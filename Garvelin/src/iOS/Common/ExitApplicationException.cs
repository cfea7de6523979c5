/*
 * An exception type with an empty-message constructor and a message constructor.
 */
using System;
namespace Garvelin.iOS.Common
{
	public class ExitApplicationException : Exception
	{
		public ExitApplicationException() : base("")
		{
		}

		public ExitApplicationException(string message) : base(message)
		{
		}
	}
}
