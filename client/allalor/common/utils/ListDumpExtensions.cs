using System.Collections;
using System.Text;

namespace allalor.common.utils
{
    public static class ListDumpExtensions
    {
        /// <summary>
        /// The list's elements, one a line, with their index.
        /// </summary>
        public static string ListDump(this IList list)
        {
            if (list == null) return "null";
            var builder = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                builder.AppendFormat("[{0}] {1}\n", i, list[i] ?? "null");
            }
            return builder.ToString();
        }
    }
}
