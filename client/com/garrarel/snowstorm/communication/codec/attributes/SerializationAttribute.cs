/*
 * Abstract base for marker attributes; AttributeUsage restricts it and its subclasses to classes.
 */
using System;

namespace com.garrarel.snowstorm.communication.codec.attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public abstract class SerializationAttribute : Attribute
	{
		protected SerializationAttribute()
		{
		}
	}
}
