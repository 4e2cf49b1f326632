namespace BelmeZa
{
	//!< per-bone flags of a running skeleton
	[System.Flags]
	public enum BoneFlag : byte
	{
		animFlagInheritRotation	= 1 << 0,
		animFlagInheritScale	= 1 << 1,
	}

	//!< BoneData flags
	[System.Flags]
	public enum BoneDataFlag : byte
	{
		flagInheritRotation	= 1 << 0,
		flagInheritScale	= 1 << 1,
	}

	//!< AnimData flags
	[System.Flags]
	public enum AnimDataFlag : byte
	{
		flagAutoTween		= 1 << 0,
	}

	//!< FrameData flags
	[System.Flags]
	public enum FrameDataFlag : byte
	{
		flagTweenScale		= 1 << 0,
		flagVisible			= 1 << 1,
		flagIdentity		= 1 << 2,
	}

	//!< MovieClip options
	[System.Flags]
	public enum MovieClipFlag : byte
	{
		FlipY						= 1 << 0,
		OverrideTimeScale			= 1 << 1,
		StartPlaying				= 1 << 2,
		UpdateWhenOffscreen			= 1 << 3,
		ApplyTimeScaleOnChildrens	= 1 << 4,
	}

	//!< what GotoAndPlay does with the children of a skeleton
	public enum ActionOnChildren
	{
		PlaySameAnimAsParent,
	}
}
