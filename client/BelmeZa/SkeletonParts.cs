namespace BelmeZa
{
	// Element types of ArmatureData, AnimData and MCTextureAtlas arrays. Only the renderer reads
	// their contents, and it is not part of this library.

	[System.Serializable]
	public struct SkinData { }

	[System.Serializable]
	public struct TimeData { }

	[System.Serializable]
	public struct AnimFrameData { }

	[System.Serializable]
	public struct TextureRegion { }
}
