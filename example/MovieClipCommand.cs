/*
 * Builds an in-memory game build for the MovieClip component. The build has a MovieClipAsset
 * stored under resources "MovieClips/demo", an RDataConfig entry mapping "movieclip-demo" to that
 * folder and name, and a shader named MovieClip. The same names are then run through the component
 * twice. In edit mode it prints the ids resolved from the skeleton, skin and animation names and
 * returns 1 if initialization failed. Otherwise it previews in 0.25 s steps until playback stops.
 * In play mode it steps the engine and watches the GameObject for a RuntimeMovieClip and for
 * whether the MovieClip is still there.
 */
using System;
using System.Collections.Generic;
using BelmeZa;
using BelmeZa.Core;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// `movieclip skeleton skin animation [feature ...]`: plays the engine, the editor and the game's
    /// build (a MovieClipAsset with the Library() below, reached through an RData). The MovieClip is
    /// validated and previewed in edit mode, then in play mode hands over to a RuntimeMovieClip.
    /// </summary>
    public static class MovieClipCommand
    {
        /// <summary>
        /// Seconds per preview step and per engine step in play mode; the 40-step caps below cover
        /// 10 s.
        /// </summary>
        const float Frame = 0.25f;

        public static int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: movieclip <skeleton> <skin> <animation> [feature ...]");
                return 1;
            }
            // Everything after the third argument is a feature name; with exactly three arguments
            // the array is empty.
            var features = new string[args.Length - 3];
            Array.Copy(args, 3, features, 0, features.Length);

            // The game's build: the asset in the engine's resources, an RData config naming it, a shader.
            var asset = ScriptableObject.CreateInstance<MovieClipAsset>();
            asset.library = Library();
            Resources.Add("MovieClips/demo", asset);
            var config = ScriptableObject.CreateInstance<RDataConfig>();
            config.m_RDataConfig.Add(new RDataConfig.RDataInfos
            {
                m_RDataGUID = "movieclip-demo",
                m_Value = new RDataValue("MovieClips", "demo", typeof(MovieClipAsset).AssemblyQualifiedName, default(RDataValueType)),
            });
            // Stored at the config path so that the "movieclip-demo" GUID given to each
            // MovieClip's RData in Create has an entry to resolve against.
            Resources.Add(IglooPath.RDATA_CONFIG, config);
            new Shader { name = "MovieClip" };

            // Edit mode: the editor sets the names; Awake validates them.
            Application.isPlaying = false;
            Application.isEditor = true;
            var go = new GameObject("clip");
            var clip = Create(go, args, features);
            Console.WriteLine("edit mode: initialized {0}, skelId {1}, skinId {2}, animId {3}, featureMask {4}",
                clip.initialized, clip.skelId, clip.skinId, clip.animId, clip.featureMask);
            // A false initialized means the names were not accepted; the print shows the selection
            // values the component holds afterwards.
            if (!clip.initialized)
            {
                Console.WriteLine("selection reset: skeleton '{0}', skin '{1}', anim '{2}', {3} features",
                    clip.skeleton, clip.skin, clip.anim, clip.features.Length);
                return 1;
            }

            // The first frame starts the preview; then the editor previews frame by frame to the end.
            Engine.Step(0f);
            bool playing = true;
            // Ends as soon as Preview returns false, or after 40 steps.
            for (int frame = 1; playing && frame <= 40; frame++)
            {
                playing = clip.Preview(Frame);
                Console.WriteLine("preview {0:0.00} s: playing {1}", frame * Frame, playing);
            }
            Console.WriteLine("CheckIfShaderExist: MovieClip {0}, Unknown {1}",
                clip.CheckIfShaderExist("MovieClip"), clip.CheckIfShaderExist("Unknown"));
            clip.CleanUpPreview();
            // The edit-mode object goes away before the switch, so the second "clip" GameObject is
            // the only one stepped in play mode.
            UnityEngine.Object.DestroyImmediate(go);

            // Play mode: the MovieClip loads its asset and hands over to a RuntimeMovieClip.
            Application.isPlaying = true;
            Application.isEditor = false;
            go = new GameObject("clip");
            Create(go, args, features);
            RuntimeMovieClip runtime = null;
            // Ends once a RuntimeMovieClip exists and reports it is not playing, or after 40
            // frames. runtime is fetched again each frame because it can be added during any step.
            for (int frame = 1; frame <= 40 && (runtime == null || runtime.isPlaying); frame++)
            {
                Engine.Step(Frame);
                runtime = go.GetComponent<RuntimeMovieClip>();
                Console.WriteLine("play frame {0} ({1:0.00} s): MovieClip present {2}, RuntimeMovieClip {3}",
                    frame, Time.realtimeSinceStartup, go.GetComponent<MovieClip>() != null,
                    runtime == null ? "none" : "skeleton " + runtime.skeletonId + ", playing " + runtime.isPlaying);
            }
            return 0;
        }

        /// <summary>
        /// Builds on an inactive GameObject so every field is set before SetActive(true), which is
        /// when Unity runs Awake.
        /// </summary>
        static MovieClip Create(GameObject go, string[] args, string[] features)
        {
            go.SetActive(false);
            var clip = go.AddComponent<MovieClip>();
            clip.asset = new RData("movieclip-demo");
            clip.skeleton = args[0];
            clip.skin = args[1];
            clip.anim = args[2];
            clip.features = features;
            clip.startPlaying = true;
            go.SetActive(true);
            return clip;
        }

        /// <summary>
        /// Two skeletons. "cat" maps to armature 0, with skin grey, anim idle and no features.
        /// "hero" maps to armature 1, with skins red and blue, anims idle and walk, and features
        /// hat=3 and glasses=4. So "hero blue walk hat" gives skeleton 1, skin 1, anim 1.
        /// </summary>
        static MovieClipLibrary Library()
        {
            // These AnimData objects are shared: idle sits at index 0 in both armatures and walk
            // at index 1 in hero's, matching each animLookup.
            var idle = new AnimData { duration = 12, frameRate = 24, playTimes = 1 };
            var walk = new AnimData { duration = 24, frameRate = 24, playTimes = 2 };
            return new MovieClipLibrary
            {
                name = "demo",
                skeletons = new SkeletonData
                {
                    lookup = new Dictionary<string, byte> { { "cat", 0 }, { "hero", 1 } },
                    armatures = new[]
                    {
                        new ArmatureData
                        {
                            anims = new[] { idle },
                            animLookup = new Dictionary<string, byte> { { "idle", 0 } },
                            skinLookup = new Dictionary<string, byte> { { "grey", 0 } },
                            featLookup = new Dictionary<string, byte>(),
                        },
                        new ArmatureData
                        {
                            anims = new[] { idle, walk },
                            animLookup = new Dictionary<string, byte> { { "idle", 0 }, { "walk", 1 } },
                            skinLookup = new Dictionary<string, byte> { { "red", 0 }, { "blue", 1 } },
                            featLookup = new Dictionary<string, byte> { { "hat", 3 }, { "glasses", 4 } },
                        },
                    },
                },
            };
        }
    }
}
