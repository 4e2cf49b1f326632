using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BelmeZa
{
	//!< library of skeletons: one ArmatureData per skeleton, found by name
	[System.Serializable]
	public sealed class SkeletonData
	{
		public	ArmatureData[]	armatures;	//!< all skeletons in the library
		public	IDictionary<string, byte>	lookup;	//!< skeleton name to index in armatures
	}

	//!< 大骨架样式，包括底层具体动画信息，如：序列帧，具体的时间
	[System.Serializable]
	public struct ArmatureData : ISerializationCallbackReceiver
	{
		// ----- public -----
		public	AnimData[]	    anims;		    //!< data for all timelines in the library
		public	BoneData[]	    bones;		    //!< data for all bones in the library
		public	SkinData[]	    skins;		    //!< data for all slots in the library
		/// <summary>
		/// Byte values cap each array at 256 entries. byte.MaxValue also serves as "no parent" in
		/// BoneData.
		/// </summary>
		public	IDictionary<string, byte>	animLookup; //!< lookup dictionary, which gives indices in animations array
		public	IDictionary<string, byte>	boneLookup; //!< lookup dictionary, which gives indices in bones array
		public	IDictionary<string, byte>	skinLookup; //!< lookup dictionary, which gives indices in slots array
		public	IDictionary<string, byte>	featLookup; //!< lookup dictionary, which gives mapping from 'feature name' to bit number; example: {"sleeves_blue":0,"sleeves_green":1,"sleeves_purple":2,"hat":3,"glasses":4}
		public	byte		commonSkin;	//!< skin index that will be applied  
		// ---- private serialization data ----
		[SerializeField] string[] lookupData;


		//!< pack all lookup dictionaries into a single lookupData
		public void OnBeforeSerialize ()
		{
			int index = 0;
			// Unity does not serialize dictionaries, so all four are flattened into one array. The
			// size assumes Pack writes one string per entry, plus three separators. For example,
			// counts 5, 10, 4 and 2 give 24 strings.
			lookupData = new string[animLookup.Count + boneLookup.Count + skinLookup.Count + featLookup.Count + 3]; // 3 empty separators between the 4 dictionaries
			// The Pack order anim, bone, skin, feature must match the Unpack order in
			// OnAfterDeserialize.
			SkeletonUtilities.Pack (lookupData, animLookup, ref index);		lookupData[index++] = "";
			SkeletonUtilities.Pack (lookupData, boneLookup, ref index);		lookupData[index++] = "";
			SkeletonUtilities.Pack (lookupData, skinLookup, ref index);		lookupData[index++] = "";
			SkeletonUtilities.Pack (lookupData, featLookup, ref index);
		}

		//!< unpack all lookup dictionaries from a single lookupData
		public void OnAfterDeserialize ()
		{
			int index = 0;
			SkeletonUtilities.Unpack (lookupData, out animLookup, ref index);
			SkeletonUtilities.Unpack (lookupData, out boneLookup, ref index);
			SkeletonUtilities.Unpack (lookupData, out skinLookup, ref index);
			SkeletonUtilities.Unpack (lookupData, out featLookup, ref index);

			// remove temporary array
			lookupData = null;
		}
	}

	[System.Serializable]
	//!< 骨骼动画数据，与 Unity 动画系统中的动画类等类似
	public struct AnimData 
	{
		// ---- public ----
		public	TimeData[]	    timelines;      //!< array of timelines
		public	AnimFrameData[]	frames;         //!< array of frames, sorted by time
		public	float		    fadeTime;       //!< fade time, valid if (flags & AnimDataFlag.enableFadeTime) != 0
		public	float		    tweenEasing;    //!< tween easing, valid if (flags & AnimDataFlag.enableTweanEasing) != 0
		public	float		    scale;          //!< scale, valid if (flags & AnimDataFlag.enableScale) != 0
		public	int			    duration;       //!< duration (== sum of all frame.duration values)
		public	byte		    playTimes;      //!< count of animation loops [0..255]; 0 = infinitive
		public	byte		    frameRate;      //!< anim frame rate
		public  AnimDataFlag	flags;	        //!< flags of option features
		
		public	bool		    autoTween   { get { return (flags & AnimDataFlag.flagAutoTween) != 0; } }
	}


	[System.Serializable]
	//!< 骨骼基础信息，如处于骨骼层级关系中的什么位置，偏移量、方位等
	public struct BoneData
	{
		public	Transform2D transform;	    //!< transform
		public	float		length;	        //!< bone length [pixels]
		/// <summary>
		/// A value of MovieClip.invalidDataId (255) marks a root bone.
		/// </summary>
		public	byte		parentId;	    //!< parent bone index
		public	BoneDataFlag	flags;	    //!< inherit flags; other fields reserved for future
		
		public	bool		inheritRotation	{ get { return (flags & BoneDataFlag.flagInheritRotation) != 0; } }
		public	bool		inheritScale	{ get { return (flags & BoneDataFlag.flagInheritScale   ) != 0; } }
	}


	[System.Serializable]
	//!< 具体的骨骼动画数据，如：动作处于哪个时间点，使用当前骨架某个插槽下动作
	public struct FrameData
	{
		public	Transform2D   transform;        //!< transform, valid for bone frame
		public	ColorTransform color;           //!< color transform, valid for bone frame
		public	Vector2	    pivot;              //!< pivot point, valid for slot frame
		public	Vector2	    scaleOffset;        //!< scale offset, valid for slot frame, if (flags & FrameDataFlag.enableScaleOffset)
		public	string		    action;             //!< action, valid for slot frame, may be NULL
		public	float		    tweenEasing;        //!< tweening easing (instead of AnimData.tweenEasing)
		public	float		    zOrder;             //!< zOrder, valid for slot frame, if (flags & FrameDataFlag.enableZOrder)
		public	int		        position;           //!< time position of the frame, always >= 0
		public	int		        duration;           //!< duration of the frame, may be 0
		public	ushort		    tweenRotate;        //!< 0 - no tween, >0 tween count, valid for bone frame, if (flags & FrameDataFlag.autoTween)
		public	sbyte		    displayIndex;       //!< index of next Slot.displayData, valid for slot frame, -1 if (flags & FrameDataFlag.hideSlot)
		public	FrameDataFlag	flags;              //!< animation flags, see AnimFrameFlag
		
		public	bool		    tweenScale  { get { return (flags & FrameDataFlag.flagTweenScale)   != 0; } }
		public	bool		    visible     { get { return (flags & FrameDataFlag.flagVisible)      != 0; } }
		public	bool		    identity    { get { return (flags & FrameDataFlag.flagIdentity)     != 0; } }
	};
}
