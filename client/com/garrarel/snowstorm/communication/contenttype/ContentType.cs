/*
 * Names the content types by their header string. A ContentType holds nothing but that string and
 * does not override equality, so two instances made with the same string are still unequal.
 */
namespace com.garrarel.snowstorm.communication.contenttype
{
	/// <summary>
	/// Shared ContentType instances; they compare by reference, like EProtocol's.
	/// </summary>
	public static class EContentType
	{
		public static readonly ContentType AMF = new ContentType("application/x-amf");
		public static readonly ContentType UrlEncodedForm = new ContentType("application/x-www-form-urlencoded");
		public static readonly ContentType TextPlain = new ContentType("text/plain");
		public static readonly ContentType TildeSeparatedString = new ContentType("text/x-tilde-separated-string");
	}

	public sealed class ContentType
	{
		public ContentType(string headerRepresentation)
		{
			this.HeaderRepresentation = headerRepresentation;
		}

		public string HeaderRepresentation { get; private set; }
	}
}
