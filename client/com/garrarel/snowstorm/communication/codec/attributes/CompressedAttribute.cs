/*
 * Member-less marker attribute that inherits SerializationAttribute's class-only usage.
 */
namespace com.garrarel.snowstorm.communication.codec.attributes
{
	public class CompressedAttribute : SerializationAttribute
	{
		public CompressedAttribute()
		{
		}
	}
}
