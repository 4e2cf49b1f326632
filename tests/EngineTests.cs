/*
 * Exercises a command queue, then a resource-reference layer built on the engine's Resources,
 * scenes and frame stepping. A module initializer registers one tree asset and one config entry
 * before any test runs, so every RData built from TreeGuid resolves through that entry. The engine
 * tests call Engine.Step to move coroutines and asynchronous loads forward. Each Load must be
 * paired with a Dispose, because the cache counts instances per entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using allalor.common.typeregistry;
using BelmeZa;
using BelmeZa.Core;
using OptimizedSerialization;
using Snowstorm.IglooUtils;
using Snowstorm.IglooUtils.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

#pragma warning disable CS0618 // RData.FromPath and ForceBypassIgloo are marked obsolete

namespace Client.Tests
{
    /// <summary>
    /// Drives the queue by hand: Start runs the first command, and each CommandCompleted call moves
    /// on to the next one, so a test can check state between steps.
    /// </summary>
    public class CommandQueueTests
    {
        [Fact]
        public void CommandQueueRunsInOrderDropsFalseConditionsAndCompletesWithTrue()
        {
            var log = new List<string>();
            bool? result = null;
            var queue = new CommandQueue();
            // Storing the flag lets the test tell not finished (null) apart from success or
            // failure.
            queue.OnCommandQueueCompleted += success => result = success;
            queue.AddCommand(c => log.Add("a"));
            // A condition returning false makes the queue skip this command without running it, as
            // the final log shows.
            queue.AddCommand(() => false, c => log.Add("dropped"));
            // This command reports its own completion from inside its body.
            queue.AddCommand(() => true, c => { log.Add("b"); c.CommandCompleted(true); });
            queue.Start();
            // After Start only the first command has run. It never reports completion, so the
            // queue waits and the completion event has not fired.
            Assert.Equal(new[] { "a" }, log);
            Assert.Null(result);

            // Completing the first command skips the dropped one and runs the last one, which
            // completes itself, so this single call finishes the whole queue.
            queue.CommandCompleted(true);
            Assert.Equal(new[] { "a", "b" }, log);
            Assert.True(result);
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void AFailedCommandClearsTheRestAndCompletingWithNothingRunningThrows()
        {
            bool? result = null;
            var queue = new CommandQueue();
            queue.OnCommandQueueCompleted += success => result = success;
            // The first command reports failure at once, inside Start.
            queue.AddCommand(c => c.CommandCompleted(false));
            // Throws if it runs, so a passing test proves that a failure discards the remaining
            // commands.
            queue.AddCommand(c => throw new Exception("must not run"));
            queue.Start();
            Assert.False(result);
            Assert.True(queue.IsEmpty);
            // With nothing running, an extra CommandCompleted is an error rather than a no-op.
            Assert.Throws<InvalidOperationException>(() => queue.CommandCompleted(true));
        }
    }

    /// <summary>Tests that share the engine stand-in's statics (and the RData dictionary) run one at a time.</summary>
    [Collection("engine")]
    public class EngineTests
    {
        /// <summary>
        /// The GUID and the folder tie the config entry, the enum attribute and the Resources key
        /// together, so changing one without the others breaks the lookups.
        /// </summary>
        const string TreeGuid = "guid-tree";
        const string TreeFolder = "EngineTests/Props";
        /// <summary>
        /// A single shared instance lets the tests check identity with Assert.Same.
        /// </summary>
        static readonly GameObject Tree = new GameObject("Tree");

        /// <summary>
        /// Tree carries the attribute that ToRData reads. NoAttribute has none, so it maps to null.
        /// </summary>
        enum Props
        {
            [ERData(TreeFolder, "Tree", typeof(GameObject))] Tree,
            NoAttribute,
        }

        /// <summary>
        /// Empty component that serves only as a host for StartCoroutine.
        /// </summary>
        class Runner : MonoBehaviour
        {
        }

        /// <summary>The game's build: the tree in the resources, and the RData config that fills the
        /// dictionary at start (so before any RData is touched).</summary>
        [ModuleInitializer]
        internal static void FillResources()
        {
            // The key is the folder, a slash and the name, the same form that ResourcesName gives
            // back in the serialization test.
            Resources.Add(TreeFolder + "/Tree", Tree);
            var config = ScriptableObject.CreateInstance<RDataConfig>();
            config.m_RDataConfig.Add(new RDataConfig.RDataInfos
            {
                m_RDataGUID = TreeGuid,
                m_Value = new RDataValue(TreeFolder, "Tree", typeof(GameObject).AssemblyQualifiedName, default(RDataValueType)),
            });
            // Registering the config under the config path constant is what lets new
            // RData(TreeGuid) resolve in every test.
            Resources.Add(IglooPath.RDATA_CONFIG, config);
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts in play mode and outside
        /// the editor.
        /// </summary>
        public EngineTests()
        {
            Application.isPlaying = true;
            Application.isEditor = false;
        }

        /// <summary>
        /// Advances the engine by aCount steps of 0.02 seconds each. The tests rely on these steps
        /// to move coroutines and pending loads forward.
        /// </summary>
        static void Frames(int aCount)
        {
            for (int i = 0; i < aCount; i++)
                Engine.Step(0.02f);
        }

        /// <summary>
        /// Yields the load request so that the coroutine reads target only after the load finishes,
        /// then hands target back through the callback.
        /// </summary>
        static IEnumerator LoadThenTarget(RData aData, Action<UnityEngine.Object> aResult)
        {
            yield return aData.Load();
            aResult(aData.target);
        }

        [Fact]
        public void RDataFromTheConfigLoadsInACoroutineThenTargetReturnsTheAsset()
        {
            var data = new RData(TreeGuid);
            UnityEngine.Object target = null;
            new GameObject("game").AddComponent<Runner>().StartCoroutine(LoadThenTarget(data, o => target = o));
            // Two steps let the coroutine wait on the load and then resume to set target.
            Frames(2);

            Assert.Same(Tree, target);
            Assert.True(data.IsLoaded);
            // Dispose releases the cached load, after which IsLoaded reports false.
            data.Dispose();
            Assert.False(data.IsLoaded);
        }

        [Fact]
        public void TwoLoadsShareOneCacheEntryThatTheSecondDisposeFrees()
        {
            var first = new RData(TreeGuid);
            // Built from the enum attribute instead of the GUID, yet it resolves to the same entry
            // as first.
            var second = Props.Tree.ToRData();
            first.Load();
            second.Load();
            Frames(1);
            // Both loads count against one cache entry: the count is 2 and both targets are the
            // same object.
            Assert.Equal(2, RDataDictionary.GetRDataInstanceCount(first));
            Assert.Same(first.target, second.target);

            // Freeing the first load leaves the entry alive for the second. The last Dispose
            // brings the count to 0.
            first.Dispose();
            Assert.True(second.IsLoaded);
            second.Dispose();
            Assert.Equal(0, RDataDictionary.GetRDataInstanceCount(first));
            Assert.False(second.IsLoaded);
        }

        [Fact]
        public void AddValueKeepsTheFirstGuidOfAValueAndRenamesATakenGuid()
        {
            string type = typeof(GameObject).AssemblyQualifiedName;
            var rock = new RDataValue("EngineTests/Rules", "Rock", type, default(RDataValueType));
            var stone = new RDataValue("EngineTests/Rules", "Stone", type, default(RDataValueType));

            // An empty GUID is refused with UnknowError.
            Assert.Equal(RDataAddResult.UnknowError, RDataDictionary.AddValue("", rock));
            Assert.Equal(RDataAddResult.Added, RDataDictionary.AddValue("guid-rock", rock));
            // The same folder, name and type under a new GUID returns None, and the value keeps
            // its first GUID, as the lookup by path on the next line shows.
            Assert.Equal(RDataAddResult.None, RDataDictionary.AddValue("guid-rock-2", new RDataValue("EngineTests/Rules", "Rock", type, default(RDataValueType))));
            Assert.Equal("guid-rock", new RData("EngineTests/Rules", "Rock", typeof(GameObject)).GUID);

            // Reusing a taken GUID for a different value still returns Added. The new value gets a
            // GUID built from its name plus its hash code, and the old GUID keeps pointing at
            // Rock.
            Assert.Equal(RDataAddResult.Added, RDataDictionary.AddValue("guid-rock", stone));
            Assert.Equal("Stone" + stone.GetHashCode(), new RData("EngineTests/Rules", "Stone", typeof(GameObject)).GUID);
            Assert.Equal("Rock", new RData("guid-rock").name);
        }

        [Fact]
        public void AnEmptyRDataIsUnavailableWithAMessageAndNeitherLoadsNorTargets()
        {
            var errors = new List<string>();
            // Counts only messages about an undefined GUID or name, so unrelated log output cannot
            // change the count.
            Application.LogCallback onLog = (message, stack, type) => { if (message.Contains("GUID or name isn't defined")) errors.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                // A default RData has neither a GUID nor a name.
                var empty = new RData();
                string message;
                Assert.False(Data.IsAvailable(empty, out message));
                Assert.Contains("GUID or name isn't defined", message);
                Assert.Null(empty.Load());
                Assert.Null(empty.target);
                Assert.Equal(2, errors.Count);
                // A folder and name with no config entry and no resource are unavailable as well.
                Assert.False(new RData("Nowhere", "Ghost", typeof(GameObject)).IsAvailable);
            }
            finally
            {
                // The handler is removed in finally, so a failed assert does not leave it attached
                // for later tests.
                Application.logMessageReceived -= onLog;
            }
        }

        [Fact]
        public void AnAvailableRDataNotLoadedYetTargetsTheAssetWithoutCaching()
        {
            var data = new RData(TreeGuid);
            Assert.True(data.IsAvailable);
            // target resolves the asset directly even though Load was never called, and the cache
            // count stays 0.
            Assert.Same(Tree, data.target);
            Assert.Equal(0, RDataDictionary.GetRDataInstanceCount(data));
        }

        [Fact]
        public void LoadLevelLoadsTheSceneByName()
        {
            // The folder is empty and the type is Object; after one step the active scene carries
            // the name Level2.
            var level = new RData("", "Level2", typeof(UnityEngine.Object));
            Data.LoadLevel(level);
            Frames(1);
            Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        }

        [Theory]
        [InlineData("Assets/Resources/EngineTests/Props/Tree.prefab", TreeFolder, TreeGuid)]
        [InlineData("EngineTests/Props/Tree", TreeFolder, TreeGuid)]
        public void FromPathSplitsAResourcesPathIntoFolderAndName(string aPath, string aFolder, string aGuid)
        {
            // The full asset path, with its resources prefix and extension, and the bare
            // resources-relative path both reduce to the same folder, name and config GUID.
            var data = RData.FromPath(aPath, typeof(GameObject));
            Assert.Equal(aFolder, data.path);
            Assert.Equal("Tree", data.name);
            Assert.Equal(aGuid, data.GUID);
        }

        [Fact]
        public void AnEnumMemberGivesItsRDataAndAnRDataReadsBackEqual()
        {
            Assert.Null(Props.NoAttribute.ToRData());
            var data = Props.Tree.ToRData();
            Assert.Equal(new RData(TreeGuid), data);

            var stream = new MemoryStream();
            // Writes with the binary serializer, then reads back from position 0. The equality
            // check and ResourcesName show that the folder and name survive the round trip.
            OptzSerializerClass<RData>.Write(new BinaryWriter(stream), data);
            stream.Position = 0;
            RData back;
            OptzSerializerClass<RData>.Read(new BinaryReader(stream), out back);
            Assert.Equal(data, back);
            Assert.Equal(TreeFolder + "/Tree", back.ResourcesName);
        }

        [Fact]
        public void TheLoadingWrapperGoesThroughRDataAndData()
        {
            // Registration and initialization both happen before the first wrapper Load.
            TypeRegistry.RegisterAssembly(typeof(Resources).Assembly);
            IglooUtilsAssembly.Initialize();

            Assert.Same(Tree, IglooResourceLoadingWrapper.Load<GameObject>(TreeFolder + "/Tree"));
            // A wrong type or a missing name gives null instead of throwing.
            Assert.Null(IglooResourceLoadingWrapper.Load<Mesh>(TreeFolder + "/Tree"));
            Assert.Null(IglooResourceLoadingWrapper.Load<GameObject>(TreeFolder + "/Missing"));
            // The bypass flag is static, so finally resets it to keep it from leaking into other
            // tests.
            IglooResourceLoadingWrapper.ForceBypassIgloo = true;
            try
            {
                Assert.Same(Tree, IglooResourceLoadingWrapper.Load<GameObject>(TreeFolder + "/Tree"));
            }
            finally
            {
                IglooResourceLoadingWrapper.ForceBypassIgloo = false;
            }
            // In this test, an empty path is the only input that throws.
            Assert.Throws<ArgumentNullException>(() => IglooResourceLoadingWrapper.Load<GameObject>(""));
        }
    }
}
