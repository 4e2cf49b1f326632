/*
 * Simulates a device for QualityManager. Frame time comes from FrameSeconds, which grows with the
 * Unity quality level and with the crowd the CrowdTester spawns, and shrinks with the device speed
 * argument. Run builds the test prefab, two hero meshes chosen by quality, a manager with four
 * quality settings, and a hero using ShaderQuality and MeshQuality. It then executes each step and
 * prints the frames taken, the quality, the mesh and the shader LOD. Manager events write the
 * static s_Done, which Frames reads to stop stepping. s_Done and CrowdTester's counters are shared
 * for the whole run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using UnityEngine;
using Quality = BelmeZa.QualitySettings;

namespace Example
{
    /// <summary>
    /// `quality <device speed> <target fps> [step...]` (steps as in the README; stop is a forced
    /// calibration stopped after 30 frames): the engine runs a frame in
    /// (1 + quality level / 4) * (1 + crowd / 10) / speed seconds, crowd being the objects the
    /// game's tester generated.
    /// </summary>
    public static class QualityCommand
    {
        /// <summary>The game's quality tester: each call adds two crowd objects under it.</summary>
        class CrowdTester : MonoBehaviour, IQualityTester
        {
            /// <summary>
            /// Shared by every tester: s_Crowd is the live crowd size read by FrameSeconds, and
            /// s_Measures counts StartTest calls for the calibration summary. m_Own lets each
            /// tester subtract only what it added.
            /// </summary>
            public static int s_Crowd, s_Measures;
            int m_Own;

            public IEnumerator GenerateObjects(Action<float> aTimeToProcess)
            {
                // Time is measured across one yielded frame, so the callback gets the duration of
                // the frame that already includes the two new objects.
                float start = Time.realtimeSinceStartup;
                for (int i = 0; i < 2; i++)
                    new GameObject("Crowd").transform.SetParent(transform, false);
                m_Own += 2;
                s_Crowd += 2;
                yield return null;
                aTimeToProcess(Time.realtimeSinceStartup - start);
            }

            public void StartTest() { s_Measures++; }

            public void StopTest() { }

            /// <summary>
            /// When a tester is destroyed its crowd leaves the count, so later frames get faster
            /// again.
            /// </summary>
            void OnDestroy() { s_Crowd -= m_Own; }
        }

        /// <summary>Marks the hero mesh prefabs, so their live copies can be found.</summary>
        class HeroMesh : MonoBehaviour
        {
            /// <summary>
            /// Every HeroMesh that ran Awake, including the two source objects. Entries are never
            /// removed; MeshName skips destroyed ones through Unity's null check.
            /// </summary>
            public static readonly List<HeroMesh> s_Woken = new List<HeroMesh>();

            void Awake() { s_Woken.Add(this); }
        }

        /// <summary>
        /// Index i gives the settings name, the Unity quality level name, and shader LOD 100 * (i +
        /// 1), so Ultra gets 400.
        /// </summary>
        static readonly string[] Names = { "Low", "Medium", "High", "Ultra" };
        static readonly string[] EngineLevels = { "Fastest", "Simple", "Good", "Fantastic" };
        static float s_Speed;
        static string s_Done;
        static int s_MeasuresBefore;

        public static int Run(string[] args)
        {
            float speed, target;
            // Speed must be positive because FrameSeconds divides by it.
            if (args.Length < 2 || !float.TryParse(args[0], out speed) || !float.TryParse(args[1], out target) || speed <= 0f)
            {
                Console.WriteLine("usage: quality <device speed> <target fps> [calibrate|calibrate!|force=N|stop|saturate|saturate!|fresh]...");
                return 1;
            }
            s_Speed = speed;
            // Steps are the arguments after the two numbers. "fresh" is removed wherever it
            // appears and deletes the saved profile before the manager loads it.
            var steps = new List<string>(args).GetRange(2, args.Length - 2);
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "quality-example");
            if (steps.Remove("fresh") && Directory.Exists(Application.persistentDataPath))
                Directory.Delete(Application.persistentDataPath, true);
            if (steps.Count == 0)
                steps.AddRange(new[] { "calibrate", "saturate" });
            Console.WriteLine("device speed {0}, target {1} fps, profile kept in the temp folder (quality-example)", speed, target);

            // The game's content: the tester prefab, and the hero mesh it ships for the current
            // quality (a low one for Low and Medium, a high one for High and Ultra).
            var tester = new GameObject("Tester");
            tester.AddComponent<CrowdTester>();
            Resources.Add("Quality/Tester", tester);
            var low = new GameObject("HeroLow");
            low.AddComponent<HeroMesh>();
            var high = new GameObject("HeroHigh");
            high.AddComponent<HeroMesh>();
            RDataDictionary.AddValue("tester", new RDataValue("Quality", "Tester", typeof(GameObject).AssemblyQualifiedName, RDataValueType.Resources));
            RDataDictionary.AddValue("hero", new RDataValue("Hero", "Mesh", typeof(GameObject).AssemblyQualifiedName, RDataValueType.Resources));
            // Every quality change points the Hero/Mesh resource, which the "hero" RData names, at
            // the high mesh for level 2 or above and at the low mesh otherwise.
            QualityManager.OnQualityChange += (q, s) => Resources.Add("Hero/Mesh", q >= 2 ? high : low);

            QualityManager.OnQualityTestBegin += () => Console.WriteLine("  calibration begins");
            // The fps shown is 1 / FrameSeconds at the moment of the change. For example, level 2,
            // 10 crowd objects and speed 30 give 1.5 * 2 / 30 = 0.1 s, printed as 10 fps.
            QualityManager.OnQualityChange += (q, s) => Console.WriteLine("  quality {0} ({1}, engine level {2}): {3:0} fps",
                q, s.name, UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()], 1f / FrameSeconds());
            // Stored rather than printed so it appears after the step's frames; setting s_Done
            // also stops Frames.
            QualityManager.OnQualityTestEnd += (q, s) => s_Done = "calibration ends: quality " + q + " (" + s.name + ") after "
                + (CrowdTester.s_Measures - s_MeasuresBefore) + " measurements";
            QualityManager.OnFpsSaturationTestBegin += () => Console.WriteLine("  saturation begins");
            QualityManager.OnFpsSaturationTestEnd += n => s_Done = "saturation ends: " + n + " generations";

            // The game's QualityManager prefab, woken once it is set up.
            var go = new GameObject("QualityManager");
            // Inactive while configured so the manager's Awake sees the full settings list and
            // both RData items.
            go.SetActive(false);
            var manager = go.AddComponent<QualityManager>();
            manager.m_BaseQuality = 1;
            manager.m_TargetFPS = target;
            manager.m_QualityTestItem = new RData("tester");
            manager.m_FPSSaturatorItem = new RData("tester");
            for (int i = 0; i < Names.Length; i++)
            {
                var settings = ScriptableObject.CreateInstance<Quality>();
                settings.name = Names[i];
                settings.m_UnityQualitySettings = EngineLevels[i];
                settings.m_ShaderLOD = 100 * (i + 1);
                manager.m_QualitySettings.Add(settings);
            }
            go.SetActive(true);
            Console.WriteLine("profile loaded: quality {0}, saturation {1}", manager.CurrentQuality, manager.FpsSaturationResult);
            // Makes the hero asset match the quality loaded from the profile before the hero below
            // is built.
            Resources.Add("Hero/Mesh", manager.CurrentQuality >= 2 ? high : low);

            var shader = new Shader { name = "Hero" };
            var hero = new GameObject("Hero");
            hero.AddComponent<MeshRenderer>().sharedMaterial = new Material(shader);
            hero.AddComponent<ShaderQuality>();
            hero.AddComponent<MeshQuality>().m_BaseMesh = new RData("hero");

            foreach (var step in steps)
            {
                Console.WriteLine("{0}:", step);
                int frame = Time.frameCount, index;
                s_MeasuresBefore = CrowdTester.s_Measures;
                s_Done = null;
                // A trailing '!' passes true to the manager call.
                if (step == "calibrate" || step == "calibrate!")
                    manager.StartQualityCalibration(step.EndsWith("!"));
                else if (step == "saturate" || step == "saturate!")
                    manager.SaturateFPS(null, step.EndsWith("!"));
                else if (step.StartsWith("force=") && int.TryParse(step.Substring(6), out index))
                    manager.ForceQuality(index);
                else if (step == "stop")
                {
                    // Forces a calibration, lets exactly 30 frames run, then stops it, whether or
                    // not it would have finished by itself.
                    manager.StartQualityCalibration(true);
                    Frames(30, false);
                    manager.StopQualityCalibration();
                }
                else
                {
                    Console.WriteLine("  unknown step");
                    return 1;
                }
                // These steps run until their end event sets s_Done; 1,000,000 is only a cap.
                // force and stop are not waited on.
                if (step.StartsWith("calibrate") || step.StartsWith("saturate"))
                    Frames(1000000, true);
                if (s_Done != null)
                    Console.WriteLine("  {0}", s_Done);
                // One more frame lets components react to the final quality before the mesh and
                // LOD are read.
                Frames(1, false);
                Console.WriteLine("  {0} frames; quality {1}; hero mesh {2}, shader LOD {3}",
                    Time.frameCount - frame, manager.CurrentQuality, MeshName(hero), shader.maximumLOD);
            }
            return 0;
        }

        static float FrameSeconds()
        {
            // Example: quality level 1, 4 crowd objects and speed 2 give (1 + 0.25) * (1 + 0.4) /
            // 2 = 0.875 s per frame.
            return (1f + UnityEngine.QualitySettings.GetQualityLevel() / 4f) * (1f + CrowdTester.s_Crowd / 10f) / s_Speed;
        }

        /// <summary>Runs frames as the engine would, until the count or (if asked) the awaited event.</summary>
        static void Frames(int aCount, bool aUntilDone)
        {
            // With aUntilDone, s_Done is checked before each step, so no frame runs once it is
            // set.
            for (int i = 0; i < aCount && !(aUntilDone && s_Done != null); i++)
                Engine.Step(FrameSeconds());
        }

        static string MeshName(GameObject aHero)
        {
            // The hero's mesh is found as the HeroMesh whose parent is the hero's transform; it
            // returns "none" if none qualifies.
            foreach (var mesh in HeroMesh.s_Woken)
                if (mesh != null && mesh.transform.parent == aHero.transform)
                    return mesh.name;
            return "none";
        }
    }
}
