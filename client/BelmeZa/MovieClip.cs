using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BelmeZa.Logging;
using BelmeZa;

namespace BelmeZa
{
	/// <summary>
	/// ExecuteInEditMode makes Awake, OnEnable, Start and Update run in the editor too, so each
	/// callback branches on Application.isPlaying.
	/// </summary>
	[ExecuteInEditMode]
	public class MovieClip : MonoBehaviour, ISerializationCallbackReceiver
	{
		static TaggedLogger m_Logger = TaggedLogger.Get (typeof(MovieClip).ToString ());

		public	RData		asset;		// RData file with MovieClipAsset

		/// <summary>
		/// True only while the Load coroutine waits for the asset. OnEnable skips AddToCache during
		/// that time.
		/// </summary>
		bool				m_assetLoadAsked	= false;

		/// <summary>
		/// Set by OnAfterDeserialize so that UpdateDataId validates the ids again after a load from
		/// YAML.
		/// </summary>
		bool				m_DataDirty;

		public MovieClipAsset editorAsset {
			get {
				// An empty GUID counts as no asset. The cast assumes the target is a
				// MovieClipAsset.
				return (asset != null && !string.IsNullOrEmpty (asset.GUID)) ? (MovieClipAsset)asset.target : null;
			}
		}

		// cached data
		public bool	initialized { get; private set; } // flag that indicates if MovieClip was initialized

		// OUTPUT: names of preselected skeleton, skin, anim, in MovieClipAsset.library.skeletons.lookup
		public	string		skeleton;
		public	string		skin;
		public	string		anim;
		public  string[]  	features = new string[0]; // unsortable array!
		public	string		shader;

		// OUTPUT: values, cpied from MovieClipAsset.library.skeletons.lookup
		public byte 		skelId	{ get; private set; }
		public byte 		skinId	{ get; private set; }
		public byte 		animId	{ get; private set; }
		/// <summary>
		/// Bit n is set for each selected feature whose featLookup value is n. For example, "hat":3
		/// and "glasses":4 give 0b11000 = 24.
		/// </summary>
		public int 			featureMask { get; private set; } // dynamically computed

		public float timeScale = 1f;
		public short playTimes = -1;

		public MovieClipFlag flags;

		// cached data
		static MovieClipSystem sys;		        //!< if MovieClip is in Edit Mode (isPlaying = false), static MovieClipSystem will be instantiated
		static GameObject      gameObjectSys;   //!< holds MovieClipSystem
		
		// in EditMode for visials
		RuntimeMovieClip 	mc; 				//!< preview (or itself in RT) RuntimeMovieClipComponent with MovieClip data
		MeshRenderer        meshRenderer;		//!< preview (or itself in RT) MeshRenderer object
		GameObject			previewGameObject;	//!< GameObject that contains RuntimeMovieClip and MeshRenderer

		/// <summary>
		/// A selection built from byte ids is never negative, so -1 forces the next Preview to
		/// rebuild the skeleton.
		/// </summary>
		long editorSelectionCache = -1;			/// Preview optimization. Selection = skelId/skinId/animId

		public bool flipY {
			get { return Get (MovieClipFlag.FlipY); }
			set { Set (MovieClipFlag.FlipY, value); }
		}

		// optional override of the timeScale with the GameObject stored in `MovieClip.asset`
		public bool overrideTimeScale {
			get { return Get (MovieClipFlag.OverrideTimeScale); }
			set { Set (MovieClipFlag.OverrideTimeScale, value); }
		}

		// flag that shows that skeleton must be initialized automatically _and_ play immediately
		public bool startPlaying {
			get { return Get (MovieClipFlag.StartPlaying); }
			set { Set (MovieClipFlag.StartPlaying, value); }
		}
			
		// flag for updating invisible skeletons: AnimationPlaybackFlags.UpdateWhenOffscreen
		public bool updateWhenOffscreen {
			get { return Get (MovieClipFlag.UpdateWhenOffscreen); }
			set { Set (MovieClipFlag.UpdateWhenOffscreen, value); }
		}

		public bool applyTimeScaleOnChildrens {
			get { return Get (MovieClipFlag.ApplyTimeScaleOnChildrens); }
			set { Set (MovieClipFlag.ApplyTimeScaleOnChildrens, value); }
		}

		/// <summary>
		/// ushort.MaxValue means no skeleton was created. byte.MaxValue means no data id, and as a
		/// bone parentId it marks a root.
		/// </summary>
		public const ushort invalidSkeletonId = ushort.MaxValue, invalidRegionId = ushort.MaxValue;
		public const byte invalidDataId = byte.MaxValue;

		// MovieClipEditor: make sure that Ids that had been saved to YAML are valid
		// call to this function triggered with IN/OUT values by MovieClipEditor
		public void UpdateData (ref MovieClipSystem.SkeletonInfo info, string skeleton, string skin, string anim, string[] features)
		{
			this.skelId		= info.dataId;
			this.skinId		= info.skinId;
			this.animId		= info.animId;
			this.featureMask= info.featMask;
			this.flipY		= info.flipY;

			this.skeleton	= skeleton;
			this.skin		= skin;
			this.anim		= anim;
			this.features	= features;
		}

		// MovieClipEditor: make sure that all ids are valid, do not load asset
		public void UpdateDataId ()
		{
			// Validation runs only after deserialization or while no pass has succeeded yet.
			if (!GetDataDirty () && initialized)
				return;

			// check, if editor selection changed
			if (editorAsset != null && !string.IsNullOrEmpty(skeleton))
			{
				SkeletonData sd = editorAsset.library.skeletons;
				byte id;

				// check skelId
				if (!sd.lookup.TryGetValue (skeleton, out id))
				{
					m_Logger.LogFormat(LogType.Error, this, "Invalid skeleton '{0}' in library '{1}'.", skeleton, editorAsset.library.name);
					// Any unknown name clears the whole selection through Reset rather than
					// keeping a partial one.
					Reset ();
					return;
				}
				skelId = id;

				// check skinId
				if (!sd.armatures[skelId].skinLookup.TryGetValue (skin, out id))
				{
					InvalidDataId ("skin", skin);
					Reset ();
					return;
				}
				skinId = id;

				// check animId
				if (!sd.armatures[skelId].animLookup.TryGetValue (anim, out id))
				{
					InvalidDataId ("animation", anim);
					Reset ();
					return;
				}
				animId = id;

				// compute mask
				int mask = 0;

				foreach (var featureName in features)
				{
					byte feature;
					
					if (!sd.armatures [skelId].featLookup.TryGetValue (featureName, out feature))
					{
						InvalidDataId ("feature", featureName);
						Reset ();
						return;
					}
					// A C# int shift uses only the low five bits, so feature numbers must stay
					// below 32. Feature 32 would set bit 0.
					mask |= 1 << feature;
				}
				
				featureMask = mask;
				initialized	= true;
				SetDataDirty (false);
			}
		}

		void InvalidDataId (string what, string name)
		{
			m_Logger.LogFormat(LogType.Error, this, "Invalid {0} '{1}' in skeleton '{2}' of library '{3}'.", what, name, skeleton, editorAsset.library.name);
		}


		//
		// Flags
		//
		bool Get (MovieClipFlag flag)			{ return (flags & flag) != 0; }

		void Set (MovieClipFlag flag, bool value)
		{
			if (value)
				flags |= flag;
			else
				flags &= ~flag;
		}

		// reset
		public void Reset (byte aSkelId = 0, bool aResetAnimSelectionSettings = true)
		{
			// Passing false keeps the ids and clears only the names and feature list.
			if (aResetAnimSelectionSettings)
			{
				skelId	= aSkelId;
				skinId	= 0;
				animId	= 0;
				featureMask = 0;
			}
			skeleton	= null;
			skin		= null;
			anim		= null;
			features    = new string[0];

			// Forces the preview to rebuild on the next Preview call.
			editorSelectionCache = -1;
		}

		void Awake ()
		{
			// validate IDs
			UpdateDataId();

			// on game: detect a missing asset early
			if (Application.isPlaying)
			{
				// error: MovieClip asset is not selected
				if (asset == null || string.IsNullOrEmpty(asset.GUID))
					m_Logger.LogFormat (LogType.Warning, this, "MovieClip '{0}' has no asset.", name, gameObject);
			}
			else
				editorSelectionCache = -1;
		}

		void OnEnable ()
		{
			// on RunTime: create RuntimeMovieClip component
			if (Application.isPlaying)
			{
				var mb = gameObject.GetComponent<RuntimeMovieClip> ();
				if (ReferenceEquals (mb, null))
					mb = gameObject.AddComponent<RuntimeMovieClip> ();

				// The runtime component takes over this component's enabled state.
				mb.enabled = enabled;

				// start loading RData
				if (asset.IsLoaded)
				{
					if (!m_assetLoadAsked)
						asset.AddToCache ();
					Init (mb);
				}
				else
					StartCoroutine (Load (mb));
			}
		}

		void Start ()
		{
			// start Preview GameObject
			if (!Application.isPlaying && editorAsset != null)
				InitPreview ();
		}

		void OnDisable ()
		{
			if (!Application.isPlaying)
				CleanUpPreview ();
			// This also runs at run time when Init destroys this component, after the asset has
			// been passed to RuntimeMovieClip.
			if (asset != null)
				asset.Dispose ();
		}

		void Init (RuntimeMovieClip mc)
		{
			// After this, only RuntimeMovieClip drives playback. Destroy takes effect at the end
			// of the frame.
			mc.Init ((MovieClipAsset)asset.target, this);
			// delete this MovieClip object, it will be replaced with runtime version
			Destroy (this);
		}

		IEnumerator Load (RuntimeMovieClip mc)
		{
			m_assetLoadAsked = true;
			yield return asset.Load ();
			m_assetLoadAsked = false;
			// delete this MovieClip object, it will be replaced with runtime version
			Init (mc);
		}

		void Update ()
		{
			if (!Application.isPlaying)
				Preview ();
		}

		// PREVIEW FUNCTIONS
		void InitPreview ()
		{
			// Preview objects are created once and reused until CleanUpPreview sets meshRenderer
			// to null.
			if (meshRenderer == null)
			{
				editorSelectionCache = -1;

				// create preview gameobject for skeleton to render
				previewGameObject	= new GameObject ("MovieClip Preview GO " + asset.name);
				// HideAndDontSave keeps the preview out of the hierarchy and the scene file, so it
				// must be destroyed explicitly.
				previewGameObject.hideFlags = HideFlags.HideAndDontSave;
				previewGameObject.SetActive (gameObject.activeInHierarchy);

				// create mesh for editor renderer
				var mesh			= new Mesh ();
				mesh.name			= "MovieClip Preview " + asset.name;
				mesh.hideFlags		= HideFlags.HideAndDontSave;
				mesh.MarkDynamic ();

				// create mc in editor mode
				meshRenderer = CreateRenderer (previewGameObject, mesh);
				mc			 = previewGameObject.AddComponent<RuntimeMovieClip> ();
				mc.hideFlags = HideFlags.HideAndDontSave;
				// Tells Preview that no skeleton exists in sys yet, so there is nothing to delete.
				mc.skeletonId = invalidSkeletonId;

				UpdatePreviewTransform ();
			}

			// global instance (used in `Preview()` function)
			if (gameObjectSys == null)
			{
				// create MovieClipSystem
				gameObjectSys = new GameObject ("MovieClipSystem Editor Preview");
				gameObjectSys.hideFlags = HideFlags.HideAndDontSave;
				sys = gameObjectSys.AddComponent<MovieClipSystem> ();
				sys.Init ();
				// Code that reaches MovieClipSystem through SmartSingleton gets this editor
				// instance.
				SmartSingleton<MovieClipSystem>._instance = sys;
			}
		}

		// make sure that Ids in selection-cache are all valid
		void CheckIds ()
		{
			SkeletonData sd = editorAsset.library.skeletons;

			// This assumes lookup values are dense, from 0 to Count-1.
			if (skelId >= sd.lookup.Count)
			{
				Reset ();
				return;
			}

			if (skinId >= sd.armatures[skelId].skinLookup.Count || animId >= sd.armatures[skelId].animLookup.Count)
				Reset (skelId);
		}

		// update the preview of the selected animation
		public	bool Preview (float aTime = 0, bool aForceUpdate = false, bool aHideInScene = false)
		{
			// exit on error
			if (editorAsset == null)
			{
				Reset ();
				return false;
			}

			CheckIds ();

			// optional update: compare selected animation
			long selection = skelId | ((long)skinId << 32) | ((long)animId << 48);

			// optimization: Transform was modified
			if (selection == editorSelectionCache && !aForceUpdate && !meshRenderer.transform.hasChanged)
				return false;

			InitPreview ();
			UpdatePreviewTransform ();

			// update selection cache
			if (editorSelectionCache != selection)
			{
				// destroy current mc
				if (mc.skeletonId != invalidSkeletonId)
				{
					sys.DeleteSkeleton (mc.skeletonId);
					DestroyImmediate (mc);
					mc = meshRenderer.gameObject.AddComponent<RuntimeMovieClip> ();
					mc.hideFlags = HideFlags.HideAndDontSave;
					mc.skeletonId = invalidSkeletonId;
				}

				// renew mesh for editor renderer
				var mesh   = meshRenderer.gameObject.GetComponent<MeshFilter> ().sharedMesh;
				sys.CreateSkeleton (mc, editorAsset.library, skelId, skinId, featureMask, mesh, meshRenderer);
				// An empty shader name falls back to "MovieClip".
				mc.shaderId = sys.InitShaders (string.IsNullOrEmpty (shader) ? "MovieClip" : shader, true);

				editorSelectionCache = selection;
			}

			// render skeleton data
			sys.EnableSkeleton (mc.skeletonId);

			//判断动画没播放时
			if (!mc.isPlaying)
			{
				// Restarts the selected animation from time 0 when it has ended or never started.
				sys.GotoAndPlay (mc.skeletonId, animId, 0f, -1, -1, ActionOnChildren.PlaySameAnimAsParent);
			}

			sys.PreviewUpdate (aTime);
			sys.DisableSkeleton (mc.skeletonId);

			return mc.isPlaying;
		}

		// Clean up preview GameObject
		public	void	CleanUpPreview ()
		{
			// The preview skeleton lives in the shared system, so it is deleted with the preview.
			if (mc != null && mc.skeletonId != invalidSkeletonId)
				sys.DeleteSkeleton (mc.skeletonId);
			if (meshRenderer != null)
			{
				var mf = meshRenderer.gameObject.GetComponent<MeshFilter>();
				if (mf)
				{
					// precious resources must be deleted
					for (int k=0, km=mf.sharedMesh.subMeshCount; k<km; k++)
						DestroyImmediate (meshRenderer.sharedMaterials[k]);
					DestroyImmediate (mf.sharedMesh);
					DestroyImmediate (mf);
				}

				// delete go and MeshRenderer
				DestroyImmediate (meshRenderer.gameObject);
				DestroyImmediate (meshRenderer);
				meshRenderer = null;
			}

			if (previewGameObject != null)
			{
				DestroyImmediate (previewGameObject);
				previewGameObject = null;
			}

			editorSelectionCache = -1;
		}

		// copy Transform from MovieClip GameObject to the Preview GameObject
		void UpdatePreviewTransform ()
		{
			// The preview has no parent, so writing world values into local fields places it
			// exactly over this object.
			previewGameObject.transform.localPosition = transform.position;
			previewGameObject.transform.localRotation = transform.rotation;
			previewGameObject.transform.localScale	  = transform.lossyScale;
			// support for flipping especially for the preview
			if (flipY)
				previewGameObject.transform.RotateAround (previewGameObject.transform.position, previewGameObject.transform.up, 180f);
		}

		void OnDrawGizmos ()
		{
			DrawGizmos ();
		}

		void DrawGizmos ()
		{
			if (meshRenderer != null)
			{
				Mesh mesh = meshRenderer.gameObject.GetComponent<MeshFilter> ().sharedMesh;
				Gizmos.matrix = Matrix4x4.TRS (meshRenderer.transform.position, meshRenderer.transform.rotation, meshRenderer.transform.lossyScale);
				Vector3 size = mesh.bounds.extents * 2;
				// Alpha 0 leaves the bounds cube invisible.
				Gizmos.color = new Color (0f, 1f, 0f, 0f);
				Gizmos.DrawCube (mesh.bounds.center, size);
			}
		}

		/// <summary>
		/// Returns false when no preview system exists or FindShader throws.
		/// </summary>
		public bool CheckIfShaderExist (string aShaderName)
		{
			Shader shader = null;
			if (sys != null)
				try{ shader = sys.FindShader (aShaderName, MovieClipSystem.ShaderZTest.Always, MovieClipSystem.ShaderType.Basic, MovieClipSystem.ShaderBlend.Add); }
				catch (System.Exception)
				{ return false; }

			return (shader != null);
		}

		internal static MeshRenderer CreateRenderer (GameObject go, Mesh mesh)
		{
			var mf = go.AddComponent<MeshFilter> ();
			var mr = go.AddComponent<MeshRenderer> ();

			// hide mesh and renderer
			mf.hideFlags = HideFlags.HideAndDontSave;
			mr.hideFlags = HideFlags.HideAndDontSave;

			// create mesh to draw
			mf.mesh = mesh;
			// The preview renderer neither casts nor receives shadows and uses no probes.
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mr.receiveShadows = false;
			mr.useLightProbes = false;
			mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

			return mr;
		}

		//
		// Data dirty state
		//
		public void SetDataDirty (bool aDirty)
		{
			m_DataDirty = aDirty;
		}

		public bool GetDataDirty ()
		{
			return m_DataDirty;
		}

		// ids must be validated again after deserialization
		public void OnAfterDeserialize ()
		{
			SetDataDirty (true);
		}

		public void OnBeforeSerialize ()
		{
		}
	}
}
