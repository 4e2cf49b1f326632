/*
 * Renders any sequence as bracketed, comma-separated text, recursing into nested sequences while
 * printing strings whole and nulls as "null".
 */
using System.Text;

namespace System.Collections.Generic
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// "[a, b, [c, d]]", or one element a line.
		/// </summary>
		public static string ToStringElement(this IEnumerable elements, bool oneElementPerLine = false)
		{
			if (elements == null)
			{
				return "null";
			}

			var builder = new StringBuilder("[");
			bool first = true;
			foreach (object element in elements)
			{
				if (!first) builder.Append(oneElementPerLine ? ",\n" : ", ");
				else if (oneElementPerLine) builder.Append('\n');
				first = false;

				IEnumerable nested = element as IEnumerable;
				// Nested sequences always render on one line, whatever oneElementPerLine is.
				builder.Append(element == null ? "null" : (nested != null && !(element is string) ? nested.ToStringElement() : element.ToString()));
			}
			// An empty sequence gives "[]" in either mode.
			builder.Append(oneElementPerLine && !first ? "\n]" : "]");
			return builder.ToString();
		}
	}
}
