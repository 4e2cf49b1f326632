// Stand-in for the MovieClip renderer's runtime component: it takes over from a MovieClip, keeps
// its skeleton id and playing state in MovieClipSystem and draws nothing.
using UnityEngine;

namespace BelmeZa
{
	public class RuntimeMovieClip : MonoBehaviour
	{
		public	ushort	skeletonId = MovieClip.invalidSkeletonId;	//!< skeleton in MovieClipSystem
		public	int		shaderId;									//!< MovieClipSystem.InitShaders result
		public	float	timeScale = 1f;
		public	bool	isPlaying { get; internal set; }			//!< set by MovieClipSystem

		//!< builds the skeleton of the MovieClip's selection; plays it at once when startPlaying is set
		public void Init (MovieClipAsset aAsset, MovieClip aMovieClip)
		{
			timeScale	= aMovieClip.timeScale;

			var sys		= SmartSingleton<MovieClipSystem>.instance;
			var mesh	= new Mesh ();
			var renderer = MovieClip.CreateRenderer (gameObject, mesh);
			sys.CreateSkeleton (this, aAsset.library, aMovieClip.skelId, aMovieClip.skinId, aMovieClip.featureMask, mesh, renderer);
			shaderId	= sys.InitShaders (string.IsNullOrEmpty (aMovieClip.shader) ? "MovieClip" : aMovieClip.shader, false);

			if (aMovieClip.startPlaying)
				sys.GotoAndPlay (skeletonId, aMovieClip.animId, 0f, -1, aMovieClip.playTimes, ActionOnChildren.PlaySameAnimAsParent);
		}
	}
}
