using UnityEngine;

namespace BelmeZa
{
	//!< MovieClipLibrary contains texture atlas and skeleton(s)
	[System.Serializable]
	public class MovieClipLibrary 
	{
		/// Library name
		public string 			name;

		/// Texture atlas that is used by the skeleton
		public MCTextureAtlas	atlas;

		/// library of skeletons with animations
		public SkeletonData		skeletons;
	}
}
