/*
 * Drives a quality manager through simulated engine frames and records its events as strings.
 * Steps advances the engine with a frame time of (1 + level/4) * (1 + live load objects/10) /
 * m_Speed, so each test picks m_Speed to place the frame rate of each level above or below target.
 * For example, level 0 with the tester's two objects at speed 150 gives 1.2/150 = 0.008 s, which
 * is 125 fps. The constructor gives each test a fresh save directory, resets static counters,
 * registers Tester as the resource behind TesterGuid and subscribes the recorders; Dispose undoes
 * all of this. The xUnit "engine" collection keeps these tests from running in parallel over the
 * shared static engine state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using OptimizedSerialization;
using UnityEngine;
using Xunit;
using EngineQuality = UnityEngine.QualitySettings;
using Quality = BelmeZa.QualitySettings;

namespace Client.Tests
{
    /// <summary>Plays the engine: a frame lasts (1 + level / 4) * (1 + generated objects / 10) / speed s.</summary>
    [Collection("engine")]
    public class QualityTests : IDisposable
    {
        /// <summary>
        /// A single key serves as both the calibration tester and the FPS saturator.
        /// </summary>
        const string TesterGuid = "q-tester";
        static readonly string[] Names = { "Fastest", "Simple", "Good", "Fantastic" };
        /// <summary>
        /// Static because the manager creates Tester copies from the resource; Steps counts only
        /// entries not yet destroyed.
        /// </summary>
        static readonly List<GameObject> s_Load = new List<GameObject>();

        /// <summary>
        /// Each generation adds two children under the tester, waits one frame and reports that
        /// frame's time. Because the load is parented to the tester, destroying the tester also
        /// destroys the load.
        /// </summary>
        class Tester : MonoBehaviour, IQualityTester
        {
            /// <summary>
            /// Counts StartTest calls across all managers in a test, for the test-count assertions.
            /// </summary>
            public static int s_Tests;

            public IEnumerator GenerateObjects(Action<float> aTimeToProcess)
            {
                for (int i = 0; i < 2; i++)
                {
                    var item = new GameObject("load");
                    item.transform.SetParent(transform, false);
                    s_Load.Add(item);
                }
                yield return null;
                aTimeToProcess(Time.deltaTime);
            }

            public void StartTest() { s_Tests++; }

            public void StopTest() { }
        }

        readonly List<GameObject> m_Objects = new List<GameObject>();
        readonly List<string> m_Events = new List<string>();
        float m_Speed;

        public QualityTests()
        {
            Application.isPlaying = true;
            // A separate temp directory per test keeps one test's saved profile out of the next
            // test.
            Directory.CreateDirectory(Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "quality-" + Guid.NewGuid()));
            // The frame time depends on the engine level, so every test starts from level 0.
            EngineQuality.SetQualityLevel(0);
            s_Load.Clear();
            Tester.s_Tests = 0;

            var prefab = Add<Tester>("Tester").gameObject;
            // Maps the guid to the resource path "Quality/Tester", which the next line fills with
            // the tester object.
            RDataDictionary.AddValue(TesterGuid, new RDataValue("Quality", "Tester", typeof(GameObject).AssemblyQualifiedName, RDataValueType.Resources));
            Resources.Add("Quality/Tester", prefab);

            QualityManager.OnQualityTestBegin += Begin;
            QualityManager.OnQualityChange += Change;
            QualityManager.OnQualityTestEnd += End;
            QualityManager.OnFpsSaturationTestBegin += SatBegin;
            QualityManager.OnFpsSaturationTestEnd += SatEnd;
        }

        void Begin() { m_Events.Add("begin"); }
        void Change(int aQuality, Quality aSettings) { m_Events.Add(aQuality.ToString()); }
        void End(int aQuality, Quality aSettings) { m_Events.Add("end " + aQuality); }
        void SatBegin() { m_Events.Add("saturation"); }
        void SatEnd(int aCount) { m_Events.Add("saturation " + aCount); }

        public void Dispose()
        {
            QualityManager.OnQualityTestBegin -= Begin;
            QualityManager.OnQualityChange -= Change;
            QualityManager.OnQualityTestEnd -= End;
            QualityManager.OnFpsSaturationTestBegin -= SatBegin;
            QualityManager.OnFpsSaturationTestEnd -= SatEnd;
            // This covers both managers and helper objects, because Add and NewManager both record
            // them.
            foreach (var obj in m_Objects)
                UnityEngine.Object.DestroyImmediate(obj);
            Directory.Delete(Application.persistentDataPath, true);
        }

        T Add<T>(string aName) where T : Component
        {
            var go = new GameObject(aName);
            m_Objects.Add(go);
            return go.AddComponent<T>();
        }

        QualityManager NewManager(int aBase, int aCount = 4)
        {
            var go = new GameObject("QualityManager");
            go.SetActive(false); // set up as its prefab, then woken
            var manager = go.AddComponent<QualityManager>();
            manager.m_BaseQuality = aBase;
            manager.m_TimeForFpsCalculator = 1f;
            manager.m_TimeAfterQualityChange = 0.1f;
            manager.m_QualityTestItem = new RData(TesterGuid);
            manager.m_FPSSaturatorItem = new RData(TesterGuid);
            // Each entry names an engine quality level and gets a shader LOD of 100 * (index + 1),
            // so index 1 gives 200.
            for (int i = 0; i < aCount; i++)
            {
                var settings = ScriptableObject.CreateInstance<Quality>();
                settings.m_UnityQualitySettings = Names[i];
                settings.m_ShaderLOD = 100 * (i + 1);
                manager.m_QualitySettings.Add(settings);
            }
            m_Objects.Add(go);
            // Activating wakes the manager, which is when a saved profile is read, as the profile
            // test shows.
            go.SetActive(true);
            // Events raised while waking are dropped, so assertions see only what the test
            // triggers.
            m_Events.Clear();
            return manager;
        }

        void RunUntil(string aEvent)
        {
            for (int frame = 0; !m_Events.Contains(aEvent); frame++)
            {
                // Caps the run at 100000 frames and reports the awaited event name on failure.
                Assert.True(frame < 100000, aEvent);
                Steps(1);
            }
        }

        void Steps(int aCount)
        {
            for (int i = 0; i < aCount; i++)
                Engine.Step((1f + EngineQuality.GetQualityLevel() / 4f) * (1f + s_Load.FindAll(o => o != null).Count / 10f) / m_Speed);
        }

        [Fact]
        public void CalibrationStepsToTheBestQualitySavesItAndMeasuresAgainOnlyWhenForced()
        {
            // Under the tester's load: 125, 83, 71 and 56 fps.
            m_Speed = 150f;
            // Calibration starts from index 1.
            var manager = NewManager(1);
            // The forced run is started by an End listener, in the frame the first run disposes its tester.
            int level = -1;
            Action<int, Quality> again = null;
            again = (q, s) =>
            {
                // Unsubscribes first so the forced run's own end event does not start a third run.
                QualityManager.OnQualityTestEnd -= again;
                level = EngineQuality.GetQualityLevel();
                m_Speed = 100f; // 83, 56, 48, 37 fps
                manager.StartQualityCalibration(true);
            };
            QualityManager.OnQualityTestEnd += again;
            manager.StartQualityCalibration();
            RunUntil("end 0");
            // The first run climbs 1, 2, 3, falls back to 2 and ends there; the forced run starts
            // again from base 1 at the slower speed and drops to 0.
            Assert.Equal(new[] { "begin", "1", "2", "3", "2", "end 2", "begin", "1", "0", "end 0" }, m_Events);
            Assert.Equal(3, level);
            Assert.Empty(s_Load.FindAll(o => o != null));

            m_Speed = 1000f;
            // Tests so far: 1, 2 and 3 in the first run, then 1 and 0 in the forced run, for 5.
            // The new manager reports the saved 0 at once without testing, so the count stays 5.
            manager = NewManagerAfter(manager);
            manager.StartQualityCalibration();
            Assert.Equal(new[] { "begin", "0", "end 0" }, m_Events);
            Assert.Equal(5, Tester.s_Tests);
        }

        [Theory]
        [InlineData(1, 300f, 3)] // up to the top, all meet it
        [InlineData(2, 50f, 0)]  // down to the bottom, none meets it
        public void CalibrationDirectionAndEdges(int aBase, float aSpeed, int aExpected)
        {
            m_Speed = aSpeed;
            NewManager(aBase).StartQualityCalibration(true);
            RunUntil("end " + aExpected);
            // Every index between base and result is tested once; for example, base 1 reaching 3
            // tests 1, 2 and 3.
            Assert.Equal(Math.Abs(aBase - aExpected) + 1, Tester.s_Tests);
        }

        [Fact]
        public void ForceQualityIgnoresOutOfRangeAndStopResetsToTheLastQuality()
        {
            m_Speed = 100f;
            var manager = NewManager(0);
            manager.ForceQuality(2);
            // Indices 4 and -1 lie outside the four settings and raise no change event.
            manager.ForceQuality(4);
            manager.ForceQuality(-1);
            Assert.Equal(new[] { "2" }, m_Events);
            manager = NewManagerAfter(manager);
            // The forced index is saved and loaded by the next manager.
            Assert.Equal(2, manager.CurrentQuality);

            manager.StartQualityCalibration(true);
            Steps(10);
            manager.StopQualityCalibration();
            Steps(500);
            // Stopping after 10 frames means no end event, even after 500 more frames.
            Assert.DoesNotContain(m_Events, e => e.StartsWith("end"));
            Assert.Equal(3, manager.CurrentQuality);
            Assert.Equal(3, NewManagerAfter(manager).CurrentQuality);
        }

        QualityManager NewManagerAfter(QualityManager aOld)
        {
            UnityEngine.Object.DestroyImmediate(aOld.gameObject);
            // The old manager is destroyed first so only one manager runs; the new one loads what
            // the old one saved.
            return NewManager(0);
        }

        [Theory]
        [InlineData(100f, 4)] // 100, 83, 71, 63 fps are above 60, then 56
        public void SaturationCountsGenerationsAndKeepsTheCount(float aSpeed, int aExpected)
        {
            m_Speed = aSpeed;
            var manager = NewManager(0);
            // The forced run is started by an End listener, in the frame the first run disposes its saturator.
            Action<int> again = null;
            again = n =>
            {
                QualityManager.OnFpsSaturationTestEnd -= again;
                manager.SaturateFPS(null, true);
            };
            QualityManager.OnFpsSaturationTestEnd += again;
            manager.SaturateFPS();
            RunUntil("saturation " + aExpected);
            // The first run's end handler starts the forced run at once, so its begin event
            // follows the count.
            Assert.Equal(new[] { "saturation", "saturation " + aExpected, "saturation" }, m_Events);
            m_Events.Clear();
            // The forced run reaches the same count.
            RunUntil("saturation " + aExpected);
            Assert.Empty(s_Load.FindAll(o => o != null));

            m_Speed = 1000f;
            manager = NewManagerAfter(manager);
            // A non-forced run reports the saved count at once, without new frames.
            manager.SaturateFPS();
            Assert.Equal(new[] { "saturation " + aExpected }, m_Events);
        }

        /// <summary>
        /// Writes the profile file that a waking manager reads: a version, a bool, the quality
        /// index, and a saturation count only from version 2 on.
        /// </summary>
        void WriteProfile(int aVersion, int aQuality, int aSaturation)
        {
            using (var writer = new BinaryWriter(File.Create(Path.Combine(Application.persistentDataPath, "QualityManager"))))
            {
                writer.Write(aVersion);
                OptzSerializer<bool>.Write(writer, true);
                OptzSerializer<int>.Write(writer, aQuality);
                if (aVersion >= 2)
                    OptzSerializer<int>.Write(writer, aSaturation);
            }
        }

        [Fact]
        public void AProfileWithoutSaturationKeepsMinusOneAndASavedIndexIsClampedToTheList()
        {
            WriteProfile(1, 1, 0);
            var manager = NewManager(0);
            Assert.Equal(1, manager.CurrentQuality);
            // A version 1 profile has no saturation field, so the result stays -1.
            Assert.Equal(-1, manager.FpsSaturationResult);

            WriteProfile(2, 3, 5);
            UnityEngine.Object.DestroyImmediate(manager.gameObject);
            manager = NewManager(0, 2);
            // The saved index 3 is clamped to 1, the last index of a two-entry list.
            Assert.Equal(1, manager.CurrentQuality);
            Assert.Equal(5, manager.FpsSaturationResult);
            manager.StartQualityCalibration();
            // Non-forced calibration reports the loaded index without running a tester.
            Assert.Equal(new[] { "begin", "1", "end 1" }, m_Events);
        }

        class MeshMark : MonoBehaviour
        {
            /// <summary>
            /// Records every instance as it wakes, so mesh copies made by MeshQuality can be found;
            /// destroyed entries compare equal to null and are filtered out.
            /// </summary>
            public static readonly List<MeshMark> s_Woken = new List<MeshMark>();

            void Awake() { s_Woken.Add(this); }
        }

        [Fact]
        public void MeshAndShaderQualityFollowTheQuality()
        {
            m_Speed = 100f;
            var manager = NewManager(0);
            manager.ForceQuality(1);
            var low = Add<MeshMark>("HeroLow").gameObject;
            low.transform.localPosition = new Vector3(1f, 0f, 0f);
            var high = Add<MeshMark>("HeroHigh").gameObject;
            RDataDictionary.AddValue("q-hero", new RDataValue("Hero", "Mesh", typeof(GameObject).AssemblyQualifiedName, RDataValueType.Resources));
            Resources.Add("Hero/Mesh", low);

            var shader = new Shader { name = "Hero" };
            var renderer = Add<MeshRenderer>("Hero");
            renderer.sharedMaterial = new Material(shader);
            var hero = renderer.gameObject;
            hero.transform.localPosition = new Vector3(10f, 0f, 0f);
            hero.AddComponent<ShaderQuality>();
            hero.AddComponent<MeshQuality>().m_BaseMesh = new RData("q-hero");
            // Only copies woken from here on are counted.
            MeshMark.s_Woken.Clear();
            Steps(1);
            // Index 1 has a shader LOD of 200.
            Assert.Equal(200, shader.maximumLOD);
            var mesh = LiveMesh(hero, "HeroLow");
            // The low mesh's local x of 1, under the hero at x 10, gives the expected world x of
            // 11.
            Assert.Equal(11f, mesh.position.x, 3);

            // The game's content for the higher qualities.
            Resources.Add("Hero/Mesh", high);
            manager.ForceQuality(2);
            Steps(1);
            Assert.Equal(300, shader.maximumLOD);
            // After the resource swap, quality 2 replaces the mesh with the high one on the next
            // frame.
            mesh = LiveMesh(hero, "HeroHigh");

            manager.ForceQuality(3);
            Assert.Equal(400, shader.maximumLOD);
            // Quality 3 changes the shader LOD at once but keeps the same mesh instance.
            Assert.Same(mesh, LiveMesh(hero, "HeroHigh"));

            UnityEngine.Object.DestroyImmediate(hero);
            manager.ForceQuality(0);
            // Once the hero is destroyed, its mesh copy goes with it and a later change creates no
            // new copy.
            Assert.Empty(MeshMark.s_Woken.FindAll(m => m != null));
        }

        /// <summary>
        /// Asserts there is exactly one live mesh copy, that it is a child of the given parent and
        /// that it has the expected name.
        /// </summary>
        static Transform LiveMesh(GameObject aParent, string aName)
        {
            var live = MeshMark.s_Woken.FindAll(m => m != null);
            Assert.Single(live);
            Assert.Same(aParent.transform, live[0].transform.parent);
            Assert.Equal(aName, live[0].name);
            return live[0].transform;
        }
    }
}
