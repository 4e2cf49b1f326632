/*
 * Covers the 2D skeleton maths (matrices, bone transforms and colour transforms), the packing of
 * name-to-id lookups around serialization, and the MovieClip component that validates its names
 * before handing over to a runtime clip. Ids builds each lookup from strings whose first character
 * is the id digit. The component tests register a resource asset and a dictionary entry through
 * Asset. They switch Application.isPlaying to false to reach the validation and preview paths,
 * then set it back to true.
 */
using BelmeZa;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using static Client.Tests.MovieClipMathTests;

namespace Client.Tests
{
    public class MovieClipMathTests
    {
        const float HalfPi = Mathf.PI / 2;

        /// <summary>
        /// Sets both skews to one value and both scales to one value, so a single skew turns the
        /// bone like a rotation.
        /// </summary>
        static Transform2D T(float x, float y, float skew, float scale)
        {
            return new Transform2D { x = x, y = y, skewX = skew, skewY = skew, scaleX = scale, scaleY = scale };
        }

        // Parent bone at (10,0) turned 90 degrees and scaled 2; child 5 along its parent's x axis.
        static Bone[] UpdateParentAndChild(BoneDataFlag childFlags, out Slot parentSlot)
        {
            var bones = new Bone[2];
            // invalidDataId marks the parent as having no parent.
            var parentData = new BoneData { transform = T(10, 0, HalfPi, 2), parentId = MovieClip.invalidDataId };
            // parentId 0 is the index of the parent in the bones array.
            var childData = new BoneData { transform = T(5, 0, 0, 1), parentId = 0, flags = childFlags };
            BoneFlag parentFlags = 0, childBoneFlags = 0;
            bones[0].Init(ref parentData, ref parentFlags);
            bones[1].Init(ref childData, ref childBoneFlags);
            bones[0].originTransformSlot = T(0, 0, 0, 1);

            var joint = new Joint();
            joint.Init(7, 0);
            // Trace for pivot (1,0) in the parent's frame: scaling by 2 gives (2,0), turning 90
            // degrees gives (0,2), and moving by (10,0) gives the (10,2) asserted below.
            joint.pivot = new Vector2(1, 0);
            parentSlot = new Slot();
            // The parent is updated first, so that the child, updated with the same bones array,
            // can build on it.
            bones[0].Update(bones, ref joint, ref parentSlot, parentFlags);
            joint.pivot = new Vector2(0, 0);
            var childSlot = new Slot();
            bones[1].Update(bones, ref joint, ref childSlot, childBoneFlags);
            return bones;
        }

        [Fact]
        public void SkeletonMath_ComposesMatricesBonesAndColours()
        {
            var m = new Matrix3x2();
            m.Identity();
            // Trace for (1,1): scaling gives (2,3), turning 90 degrees gives (-3,2), and
            // translating by (1,2) gives (-2,4). z passes through as 9.
            m.Scale(2, 3);
            m.Rotate(HalfPi);
            m.Translate(1, 2);
            var v = new Vector3(1, 1, 9);
            m.Transform(ref v);
            Assert.Equal(new[] { -2f, 4, 9 }, new[] { v.x, v.y, v.z }, Near);
            // Copy of the struct; inverting it maps (-2,4) back to (1,1).
            var inverse = m;
            inverse.Invert();
            inverse.Transform(ref v);
            Assert.Equal(new[] { 1f, 1 }, new[] { v.x, v.y }, Near);
            // Concatenating the matrix with its inverse gives the identity.
            m.Concat(ref inverse);
            Assert.Equal(new[] { 1f, 0, 0, 1, 0, 0 }, new[] { m.a, m.b, m.c, m.d, m.tx, m.ty }, Near);

            Slot slot;
            UpdateParentAndChild(BoneDataFlag.flagInheritRotation | BoneDataFlag.flagInheritScale, out slot);
            // the slot (pivot 1,0) is placed by the parent bone's matrix
            Assert.Equal(new[] { 10f, 2 }, new[] { slot.globalTransformMatrix.tx, slot.globalTransformMatrix.ty }, Near);
            // With no colour applied, the slot keeps the original colour.
            Assert.True(slot.color.IsEqual(ref ColorTransform.originalColor));

            var a = new ColorTransform { offset = new Color(0.1f, 0, 0, 0), multiplier = new Vector4(0.5f, 1, 1, 1) };
            var b = new ColorTransform { offset = new Color(0.2f, 0, 0, 0), multiplier = new Vector4(0.5f, 1, 1, 1) };
            // Trace: Concat adds the offsets (0.1 + 0.2 = 0.3) and multiplies the multipliers (0.5
            // × 0.5 = 0.25). Minus subtracts component by component: 0.3 − 0.2 = 0.1 and 0.25 −
            // 0.5 = −0.25.
            a.Concat(ref b);
            var diff = new ColorTransform();
            diff.Minus(ref a, ref b);
            Assert.Equal(new[] { 0.3f, 0.25f, 0.1f, -0.25f }, new[] { a.offset.r, a.multiplier.x, diff.offset.r, diff.multiplier.x }, Near);
        }

        [Theory]
        [InlineData(true, true, 10, 10, HalfPi, 2)]
        [InlineData(true, false, 10, 5, HalfPi, 1)]
        [InlineData(false, false, 15, 0, 0, 1)]
        public void ChildBone_TakesOnlyTheInheritedPartsOfItsParent(bool rotation, bool scale, float x, float y, float skew, float scaleXY)
        {
            // With both flags the child sits 5 along the parent's turned and doubled axis,
            // (10,0)+(0,10) = (10,10), and takes the parent's skew and scale. With rotation only
            // it is (10,5) with scale 1. With neither it is (15,0), untouched.
            var flags = (rotation ? BoneDataFlag.flagInheritRotation : 0) | (scale ? BoneDataFlag.flagInheritScale : 0);
            Slot slot;
            var child = UpdateParentAndChild(flags, out slot)[1].globalTransformBone;
            Assert.Equal(new[] { x, y, skew, skew, scaleXY, scaleXY },
                new[] { child.x, child.y, child.skewX, child.skewY, child.scaleX, child.scaleY }, Near);
        }

        [Fact]
        public void Invert_OfASingularMatrix_ZeroesItAndNegatesTheTranslation()
        {
            // The determinant is 1·4 − 2·2 = 0, so with no inverse the linear part is zeroed and
            // the translation is negated.
            var m = new Matrix3x2 { a = 1, b = 2, c = 2, d = 4, tx = 3, ty = -4 };
            m.Invert();
            Assert.Equal(new[] { 0f, 0, 0, 0, -3, 4 }, new[] { m.a, m.b, m.c, m.d, m.tx, m.ty });
        }

        [Theory]
        [InlineData(2, 3, 0.3f, 0.2f)]
        [InlineData(-2, 3, -0.5f, 2.5f)]
        [InlineData(2, -3, 2.5f, -0.5f)]
        public void Transform2D_ToMatrixAndBack_KeepsSignedScaleAndSkew(float scaleX, float scaleY, float skewX, float skewY)
        {
            var t = new Transform2D { x = 5, y = -1, skewX = skewX, skewY = skewY, scaleX = scaleX, scaleY = scaleY };
            var m = new Matrix3x2();
            t.ToMatrix(ref m);
            var back = new Transform2D();
            // The sign flags tell ToTransform the scale signs, which a matrix alone cannot
            // separate from a half-turn in the skews; with them, the signed scales and skews come
            // back as given.
            m.ToTransform(ref back, scaleX > 0, scaleY > 0);
            Assert.Equal(new[] { 5f, -1, skewX, skewY, scaleX, scaleY },
                new[] { back.x, back.y, back.skewX, back.skewY, back.scaleX, back.scaleY }, Near);
        }

        [Fact]
        public void Lookups_ArePackedBeforeSerializationAndComeBackAfterIt()
        {
            var anim = Ids("0idle", "1walk:fast");
            var skin = Ids("0red");
            var feat = Ids("3hat", "4glasses");
            var armature = new ArmatureData { animLookup = anim, boneLookup = Ids(), skinLookup = skin, featLookup = feat };
            // Setting the dictionaries to null between the two calls proves that
            // OnAfterDeserialize rebuilds them from the packed form, not from the originals.
            armature.OnBeforeSerialize();
            armature.animLookup = armature.boneLookup = armature.skinLookup = armature.featLookup = null;
            armature.OnAfterDeserialize();
            Assert.Equal(anim, armature.animLookup);
            // An empty lookup comes back empty, not null.
            Assert.Empty(armature.boneLookup);
            Assert.Equal(skin, armature.skinLookup);
            Assert.Equal(feat, armature.featLookup);

            // 300 is larger than a byte can hold, which checks that the atlas keeps ushort ids.
            var regions = new Dictionary<string, ushort> { { "head", 0 }, { "arm", 300 } };
            var atlas = new MCTextureAtlas { lookup = regions };
            atlas.OnBeforeSerialize();
            atlas.lookup = null;
            atlas.OnAfterDeserialize();
            Assert.Equal(regions, atlas.lookup);
        }

        // "3hat" is hat = 3
        internal static Dictionary<string, byte> Ids(params string[] names)
        {
            // The first character minus '0' is the id, so only single digits 0 to 9 work, and the
            // rest of the string is the key. A duplicate key throws from Dictionary.Add.
            var ids = new Dictionary<string, byte>();
            foreach (var name in names)
                ids.Add(name.Substring(1), (byte)(name[0] - '0'));
            return ids;
        }

        static readonly FloatNear Near = new FloatNear();

        /// <summary>
        /// Float comparer with a 1e-4 tolerance. GetHashCode is constant so that near-equal values
        /// are never split by their hash.
        /// </summary>
        class FloatNear : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-4; }
            public int GetHashCode(float f) { return 0; }
        }
    }

    /// <summary>
    /// Runs in the engine collection because it registers resources and dictionary values in the
    /// same statics that EngineTests uses.
    /// </summary>
    [Collection("engine")]
    public class MovieClipComponentTests
    {
        // "hero" (id 1): skins red/blue, idle (12 frames at 24 fps, once) and walk, features hat=3, glasses=4.
        static RData Asset()
        {
            var idle = new AnimData { duration = 12, frameRate = 24, playTimes = 1 };
            var asset = ScriptableObject.CreateInstance<MovieClipAsset>();
            asset.library = new MovieClipLibrary { name = "lib", skeletons = new SkeletonData {
                lookup = Ids("0cat", "1hero"),
                armatures = new[] {
                    new ArmatureData { anims = new[] { idle }, animLookup = Ids("0idle"), skinLookup = Ids("0grey"), featLookup = Ids() },
                    new ArmatureData { anims = new[] { idle, idle }, animLookup = Ids("0idle", "1walk"), skinLookup = Ids("0red", "1blue"),
                        featLookup = Ids("3hat", "4glasses") } } } };
            // Registered under MovieClips/hero, matching the folder and name of the dictionary
            // entry below.
            Resources.Add("MovieClips/hero", asset);
            // The shader is created only when none named MovieClip can be found, because Asset
            // runs once for each clip.
            if (Shader.Find("MovieClip") == null)
                new Shader { name = "MovieClip" };
            RDataDictionary.AddValue("movieclip-hero", new RDataValue("MovieClips", "hero", typeof(MovieClipAsset).AssemblyQualifiedName, RDataValueType.Resources));
            return new RData("movieclip-hero");
        }

        static MovieClip Clip(GameObject go, string skeleton, string skin, string anim, params string[] features)
        {
            // The object is deactivated before the component is added, so all names below are set
            // before activation.
            go.SetActive(false);
            var clip = go.AddComponent<MovieClip>();
            clip.asset = Asset();
            clip.skeleton = skeleton; clip.skin = skin; clip.anim = anim; clip.features = features;
            clip.startPlaying = true;
            return clip;
        }

        [Fact]
        public void MovieClip_ValidatesItsNamesThenHandsOverToTheRuntimeClip()
        {
            Application.isPlaying = true;
            var go = new GameObject("clip");
            var clip = Clip(go, "hero", "blue", "walk", "hat", "glasses");
            go.SetActive(true);
            // hero, blue and walk each have id 1. The feature mask has one bit per feature id:
            // hat=3 and glasses=4 give 8 + 16 = 24.
            Assert.Equal(new[] { 1, 1, 1, 24 }, new[] { clip.skelId, clip.skinId, clip.animId, clip.featureMask });

            // After one play-mode step the MovieClip is gone and a RuntimeMovieClip is on the
            // object and playing.
            Engine.Step(0.125f);
            var runtime = go.GetComponent<RuntimeMovieClip>();
            Assert.Null(go.GetComponent<MovieClip>());
            Assert.True(runtime.isPlaying);
            Object.DestroyImmediate(go);
        }

        [Theory]
        [InlineData("dog", "red", "idle", "hat", "Invalid skeleton 'dog' in library 'lib'.")]
        [InlineData("hero", "green", "idle", "hat", "Invalid skin 'green' in skeleton 'hero' of library 'lib'.")]
        [InlineData("hero", "red", "run", "hat", "Invalid animation 'run' in skeleton 'hero' of library 'lib'.")]
        [InlineData("hero", "red", "walk", "wings", "Invalid feature 'wings' in skeleton 'hero' of library 'lib'.")]
        public void UnknownName_LogsAnErrorAndResetsTheSelection(string skeleton, string skin, string anim, string feature, string error)
        {
            // Validation runs on activation with isPlaying false. The flag is set back to true
            // right after, so the asserts and later tests run in play mode.
            Application.isPlaying = false;
            var go = new GameObject("clip");
            var clip = Clip(go, skeleton, skin, anim, "hat", feature);
            var errors = new List<string>();
            // The log type is prefixed so that the expected text also checks that the message is
            // an Error.
            Application.LogCallback log = (text, stack, type) => errors.Add(type + " " + text);
            Application.logMessageReceived += log;
            go.SetActive(true);
            Application.logMessageReceived -= log;
            Application.isPlaying = true;
            // Each case breaks exactly one name, and exactly one error tagged with the class is
            // expected.
            Assert.Equal(new[] { "Error [BelmeZa.MovieClip] " + error }, errors);
            // A failure clears every selection, not only the bad one.
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { clip.skelId, clip.skinId, clip.animId, clip.featureMask });
            Assert.True(clip.skeleton == null && clip.skin == null && clip.anim == null && clip.features.Length == 0 && !clip.initialized);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void Preview_PlaysTheSelectedAnimationToItsEndAndCleanUpDestroysIt()
        {
            Application.isPlaying = false;
            try
            {
                var go = new GameObject("clip");
                var clip = Clip(go, "hero", "red", "idle");
                go.SetActive(true);
                Engine.Step(0f);
                // idle is 12 frames at 24 fps, so it lasts 0.5 s. Four steps of 0.125 s reach 0.5,
                // and the expected results are true for the first three and false for the fourth,
                // the step that reaches the end of the single play.
                var played = new[] { clip.Preview(0.125f), clip.Preview(0.125f), clip.Preview(0.125f), clip.Preview(0.125f) };
                Assert.Equal(new[] { true, true, true, false }, played);
                Assert.True(clip.CheckIfShaderExist("MovieClip"));
                Assert.False(clip.CheckIfShaderExist("Unknown"));

                // The preview object is private, so reflection fetches it to check that clean-up
                // destroys it together with its mesh and material.
                var preview = (GameObject)typeof(MovieClip).GetField("previewGameObject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(clip);
                var mesh = preview.GetComponent<MeshFilter>().sharedMesh;
                var material = preview.GetComponent<MeshRenderer>().sharedMaterial;
                clip.CleanUpPreview();
                // Compared with == so that the engine's equality of destroyed objects to null
                // applies.
                Assert.True(preview == null && mesh == null && material == null);
                Object.DestroyImmediate(go);
            }
            finally
            {
                // Restores play mode even when an assert fails.
                Application.isPlaying = true;
            }
        }
    }
}
