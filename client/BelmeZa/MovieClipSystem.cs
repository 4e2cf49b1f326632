// Stand-in for the MovieClip renderer: it keeps the skeletons (id, animations, playing state),
// advances their time and stops an animation after its duration. It draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
	public class MovieClipSystem : MonoBehaviour
	{
		//!< selection of a skeleton
		public struct SkeletonInfo
		{
			public	byte	dataId;		//!< index in SkeletonData.armatures
			public	byte	skinId;
			public	byte	animId;
			public	int		featMask;
			public	bool	flipY;
		}

		public enum ShaderZTest	{ Always }
		public enum ShaderType	{ Basic }
		public enum ShaderBlend	{ Add }

		class Skeleton
		{
			public	RuntimeMovieClip	mc;
			public	AnimData[]			anims;
			public	bool				enabled = true;
			public	float				time;
			public	float				end;	// time at which the animation stops; < 0: loops forever
		}

		List<Skeleton>	m_Skeletons = new List<Skeleton> ();	// index = skeleton id, null = free
		List<string>	m_Shaders	= new List<string> ();		// index = shader id

		public void Init ()
		{
			m_Skeletons.Clear ();
			m_Shaders.Clear ();
		}

		//!< creates the skeleton skelId of the library with a skin and features; sets mc.skeletonId
		public void CreateSkeleton (RuntimeMovieClip mc, MovieClipLibrary library, byte skelId, byte skinId, int featMask, Mesh mesh, MeshRenderer renderer)
		{
			var s = new Skeleton { mc = mc, anims = library.skeletons.armatures[skelId].anims };

			// one sub-mesh drawn with one material
			mesh.subMeshCount = 1;
			renderer.sharedMaterials = new Material[] { new Material (FindShader ("MovieClip", ShaderZTest.Always, ShaderType.Basic, ShaderBlend.Add)) };

			int id = m_Skeletons.IndexOf (null);
			if (id < 0)
			{
				id = m_Skeletons.Count;
				m_Skeletons.Add (s);
			}
			else
				m_Skeletons[id] = s;
			mc.skeletonId = (ushort)id;
		}

		public void DeleteSkeleton (ushort skeletonId)
		{
			m_Skeletons[skeletonId] = null;
		}

		public void EnableSkeleton (ushort skeletonId)	{ m_Skeletons[skeletonId].enabled = true; }
		public void DisableSkeleton (ushort skeletonId)	{ m_Skeletons[skeletonId].enabled = false; }

		//!< id of the shader with that name, added on first use
		public int InitShaders (string aName, bool aReload)
		{
			int id = m_Shaders.IndexOf (aName);
			if (id < 0)
			{
				id = m_Shaders.Count;
				m_Shaders.Add (aName);
			}
			return id;
		}

		//!< the engine's shader of that name (the stand-in has one variant per name), null if none
		public Shader FindShader (string aName, ShaderZTest aZTest, ShaderType aType, ShaderBlend aBlend)
		{
			return Shader.Find (aName);
		}

		//!< plays animation animId from time aPosition; aPlayTimes < 0 takes the animation's own count
		// (0 loops forever). The stand-in neither fades nor has children, so aFadeInTime and aAction
		// change nothing.
		public void GotoAndPlay (ushort skeletonId, byte animId, float aPosition, float aFadeInTime, int aPlayTimes, ActionOnChildren aAction)
		{
			var s = m_Skeletons[skeletonId];
			var anim = s.anims[animId];
			int loops = aPlayTimes < 0 ? anim.playTimes : aPlayTimes;

			s.time			= aPosition;
			s.end			= loops == 0 ? -1f : loops * (float)anim.duration / anim.frameRate;
			s.mc.isPlaying	= true;
		}

		//!< advances the enabled skeletons by aTime seconds (editor preview)
		public void PreviewUpdate (float aTime)
		{
			Advance (aTime);
		}

		void Update ()
		{
			Advance (Time.deltaTime);
		}

		void Advance (float aTime)
		{
			foreach (var s in m_Skeletons)
			{
				// skip free ids, disabled skeletons and those whose component is gone or disabled
				if (s == null || !s.enabled || s.mc == null || !s.mc.enabled || !s.mc.isPlaying)
					continue;
				s.time += aTime * s.mc.timeScale;
				if (s.end >= 0 && s.time >= s.end)
				{
					s.time = s.end;
					s.mc.isPlaying = false;
				}
			}
		}
	}
}
