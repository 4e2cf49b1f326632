using System.Collections.Generic;

namespace BelmeZa
{
	//!< Flattens lookup dictionaries into string arrays for serialization and back
	public static class SkeletonUtilities
	{
		// Each entry becomes one string "name:value", never empty, so "" can separate
		// dictionaries packed into one array. The value is read after the last ':'.

		public static void Pack (string[] data, IDictionary<string, byte> lookup, ref int index)
		{
			foreach (var pair in lookup)
				data[index++] = pair.Key + ":" + pair.Value;
		}

		public static void Pack16 (string[] data, IDictionary<string, ushort> lookup, ref int index)
		{
			foreach (var pair in lookup)
				data[index++] = pair.Key + ":" + pair.Value;
		}

		//!< reads entries from index up to a "" separator (skipped) or the end of data
		public static void Unpack (string[] data, out IDictionary<string, byte> lookup, ref int index)
		{
			var result = new Dictionary<string, byte> ();
			for (string key, value; Next (data, ref index, out key, out value); )
				result.Add (key, byte.Parse (value));
			lookup = result;
		}

		public static void Unpack16 (string[] data, out IDictionary<string, ushort> lookup, ref int index)
		{
			var result = new Dictionary<string, ushort> ();
			for (string key, value; Next (data, ref index, out key, out value); )
				result.Add (key, ushort.Parse (value));
			lookup = result;
		}

		static bool Next (string[] data, ref int index, out string key, out string value)
		{
			key = value = null;
			// no data (nothing was packed) gives an empty dictionary
			if (data == null || index >= data.Length)
				return false;
			string entry = data[index++];
			if (entry.Length == 0)
				return false;
			int colon = entry.LastIndexOf (':');
			key = entry.Substring (0, colon);
			value = entry.Substring (colon + 1);
			return true;
		}
	}
}
