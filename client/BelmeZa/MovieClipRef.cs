/*
 * Looks up the RuntimeMovieClip on the same GameObject once, in Start, and exposes it read-only,
 * logging a warning when none is attached.
 */
using UnityEngine;
using BelmeZa;
using BelmeZa.Logging;

namespace BelmeZa
{
	public class MovieClipRef : MonoBehaviour
	{
		static TaggedLogger m_Logger = TaggedLogger.Get (typeof(MovieClipRef).ToString ());

		public RuntimeMovieClip movieClip { get; private set; }

		void Start ()
		{
			movieClip = GetComponent<RuntimeMovieClip> ();
			if (movieClip == null)
				m_Logger.LogWarning ("No MovieClip.", this);
		}
	}
}
