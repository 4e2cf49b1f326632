using UnityEngine;

namespace BelmeZa
{
	public class MovieClipAsset : ScriptableObject
	{
		/// <summary>
		/// Static, so one switch is shared by every MovieClipAsset.
		/// </summary>
		public static bool	disableValidation = false;
		//! YAML asset with skeleton animations
		public MovieClipLibrary	library;

	}
}
