using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelmeZa
{
	//!< Texture with list of atlased images for MovieClip
	[System.Serializable]
	public sealed class MCTextureAtlas : ISerializationCallbackReceiver
	{
		public	Texture2D   texture;    //!< Movie clip assets are atlased into the single texture
		public	TextureRegion[] regions;    //!< Texture regions in UV space
		public	IDictionary<string, ushort>	lookup; //!< Assotiate strings with indices
		[SerializeField] string[] lookupData; // private serialization data
	
		//!< pack lookup into lookupData on serialization
		public void OnBeforeSerialize ()
		{
			// With no lookup, lookupData is left as it is.
			if (ReferenceEquals (lookup, null))
				return;

			int index		= 0;
			// One string per entry. Indices are ushort, so the atlas may hold more than 256
			// regions.
			lookupData		= new string[lookup.Count];
			SkeletonUtilities.Pack16 (lookupData, lookup, ref index);
		}

		//!< unpack lookup from lookupData on deserialization
		public void OnAfterDeserialize ()
		{
			int index = 0;
			// Dropped after unpacking, so the dictionary is the only copy until the next save.
			SkeletonUtilities.Unpack16 (lookupData, out lookup, ref index);

			// remove temporary array
			lookupData = null;
		}
	}
}
