/*
 * Exception raised when the resource loading wrapper's reflective setup fails, carrying the
 * underlying cause.
 */
using System;

namespace Snowstorm.IglooUtils.Resources.Exceptions
{
	public class IglooResourceLoadingWrapperInitialisationException : Exception
	{
		public IglooResourceLoadingWrapperInitialisationException(string message, Exception cause) : base(message, cause)
		{
		}
	}
}
