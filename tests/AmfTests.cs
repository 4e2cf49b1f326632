/*
 * xUnit tests of the AMF3 serializer: round trips through AmfUtils, raw byte checks, conversion
 * into typed fields, deep cloning with Cloner, and the one-time type registration of
 * AmfSerializationAssembly. The fixture classes at the top are registered under their RemoteClass
 * aliases in the static constructor, so the deserializer can rebuild them by class name.
 * TypeRegistry is global state that every test shares, so the test that re-maps the Tuple2 name
 * puts the real type back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using allalor.common.typeregistry;
using com.garrarel.common.messaging.tuple;
using Snowstorm.Serialization.Amf;
using Snowstorm.Serialization.Amf.Amf3;
using Snowstorm.Serialization.Amf.Attribute;
using Snowstorm.Serialization.Amf.Base;
using Snowstorm.Serialization.Amf.Utils;
using Xunit;

namespace Client.Tests
{
    public enum AmfColor { Red, Green, Blue }

    [RemoteClass(alias = "amf.test.Node")]
    public class AmfNode
    {
        public int Id;
        public AmfNode Next;
        /// <summary>
        /// Marked Transient, so serialization and Cloner drop it; the tests set it to "tmp" and
        /// expect null back.
        /// </summary>
        [Transient] public string Scratch;
        /// <summary>
        /// Internal, so Cloner reaches it only when given the NonPublic binding flag.
        /// </summary>
        internal int Rank { get; set; }
    }

    [RemoteClass(alias = "amf.test.Ext")]
    public class AmfExt : IExternalizable
    {
        public int X;
        public string Tag;
        public object Payload;
        /// <summary>
        /// The trailing true is asserted by readExternal, so a reader that consumes fewer or more
        /// bytes than were written fails there.
        /// </summary>
        public void writeExternal(IDataOutput o) { o.writeInt(X); o.writeUTF(Tag); o.writeObject(Payload); o.writeBoolean(true); }
        public void readExternal(IDataInput i) { X = i.readInt(); Tag = i.readUTF(); Payload = i.readObject(); Assert.True(i.readBoolean()); }
    }

    [RemoteClass(alias = "amf.test.Graph")]
    public class AmfGraph
    {
        /// <summary>
        /// Starts non-null, so a null read back proves a null was written and applied, not skipped.
        /// </summary>
        public object Null = "not null";
        public bool Flag;
        public int Int;
        public long Long;
        public double Dbl;
        public string S1, S2;
        public DateTime When;
        public AmfColor Color;
        public int[] Ints;
        public object[] Objs;
        public List<int> LInts;
        public List<long> LLongs;
        public List<double> LDbls;
        public List<AmfNode> Nodes;
        public Dictionary<string, int> Dict;
        public byte[] Bytes;
        /// <summary>
        /// NewGraph points A, B and Ext.Payload at one node so reference identity can be checked
        /// after a round trip.
        /// </summary>
        public AmfNode A, B;
        public AmfGraph Self;
        public AmfExt Ext;
        public string Name { get; set; }
    }

    [RemoteClass(alias = "amf.test.Conv")]
    public class AmfConv
    {
        public int I; public long L; public float F; public double D; public short S; public int? N;
        public AmfColor E, E2;
        /// <summary>
        /// Map and Map2 are given one dictionary, so the conversion to long values must keep them
        /// one instance.
        /// </summary>
        public List<string> Names; public float[] Fs; public List<float> LFs; public Dictionary<string, long> Map, Map2;
        public IEnumerable<string> Seq; public IDictionary<string, int> IMap;
    }

    public class AmfTests
    {
        /// <summary>
        /// Without registration, these aliases would come back as ASObject, as the
        /// unregistered-class test shows.
        /// </summary>
        static AmfTests()
        {
            foreach (var t in new[] { typeof(AmfNode), typeof(AmfExt), typeof(AmfGraph), typeof(AmfConv) }) TypeRegistry.RegisterType(t);
        }

        /// <summary>
        /// Serializes and then deserializes the whole value, so reference tables are built and read
        /// back within one stream.
        /// </summary>
        private static T RoundTrip<T>(object o) { return (T)AmfUtils.Deserialize(AmfUtils.Serialize(o)); }

        private static AmfGraph NewGraph()
        {
            // Scratch is transient, so this value must not survive a round trip or a clone.
            var shared = new AmfNode { Id = 7, Scratch = "tmp" };
            return new AmfGraph
            {
                Null = null, Flag = true, Int = -5, Long = 1L << 40, Dbl = 2.5, S1 = "twice-string", S2 = "twice-string",
                When = new DateTime(2020, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc), Color = AmfColor.Blue,
                Ints = new[] { 1, -2, 300 }, Objs = new object[] { "x", 4, null, true },
                LInts = new List<int> { 1, -1 }, LLongs = new List<long> { 0, 4000000000 }, LDbls = new List<double> { 0.5, -1e300 },
                Nodes = new List<AmfNode> { new AmfNode { Id = 1 }, new AmfNode { Id = 2 } },
                Dict = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, Bytes = new byte[] { 0, 255, 17 },
                A = shared, B = shared, Ext = new AmfExt { X = 42, Tag = "ext", Payload = shared }, Name = "prop",
            };
        }

        [Fact]
        public void RoundTripGivesEqualGraph()
        {
            var g = NewGraph();
            // A cycle back to the root, which the reader must resolve to the object it is still
            // building.
            g.Self = g;
            var r = RoundTrip<AmfGraph>(g);

            Assert.Null(r.Null);
            Assert.True(r.Flag);
            Assert.Equal((-5, 1L << 40, 2.5, "twice-string", "twice-string"), (r.Int, r.Long, r.Dbl, r.S1, r.S2));
            Assert.Equal(g.When, r.When);
            Assert.Equal(AmfColor.Blue, r.Color);
            Assert.Equal(g.Ints, r.Ints);
            Assert.Equal(g.Objs, r.Objs);
            Assert.Equal(g.LInts, r.LInts);
            Assert.Equal(g.LLongs, r.LLongs);
            Assert.Equal(g.LDbls, r.LDbls);
            Assert.Equal(new[] { 1, 2 }, r.Nodes.Select(n => n.Id));
            Assert.Equal(g.Dict, r.Dict);
            Assert.Equal(g.Bytes, r.Bytes);
            Assert.Equal(7, r.A.Id);
            Assert.Null(r.A.Scratch);
            // One node written twice comes back as one instance, not two copies.
            Assert.Same(r.A, r.B);
            Assert.Same(r, r.Self);
            Assert.Equal((42, "ext"), (r.Ext.X, r.Ext.Tag));
            Assert.Same(r.A, r.Ext.Payload);
            Assert.Equal("prop", r.Name);
        }

        [Fact]
        public void UnregisteredClassNameGivesASObject()
        {
            var unknown = new ASObject("amf.test.NobodyRegisteredThis") { { "a", 1 }, { "b", "x" } };
            // The alias is in no registry, so the reader keeps the class name and members in an
            // ASObject.
            var r = RoundTrip<ASObject>(unknown);
            Assert.Equal("amf.test.NobodyRegisteredThis", r.TypeName);
            Assert.Equal(1, r["a"]);
            Assert.Equal("x", r["b"]);
        }

        [Fact]
        public void CloneIsDeepAndSkipsTransient()
        {
            var g = NewGraph();
            var c = Cloner.Clone(g);
            Assert.NotSame(g, c);
            Assert.NotSame(g.A, c.A);
            Assert.NotSame(g.Nodes[0], c.Nodes[0]);
            Assert.NotSame(g.Dict, c.Dict);
            Assert.NotSame(g.Ints, c.Ints);
            Assert.NotSame(g.Ext, c.Ext);
            // Equal values in distinct instances show the copy is deep.
            Assert.Equal((7, 2, "prop"), (c.A.Id, c.Nodes[1].Id, c.Name));
            Assert.Equal(g.Dict, c.Dict);
            Assert.Null(c.A.Scratch);
            // Non-public flags reach a property whose getter is not public.
            Assert.Equal(2, Cloner.Clone(new AmfNode { Rank = 2 }, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Rank);
        }

        [Fact]
        public void InitializeRegistersOnce()
        {
            const string name = "com.garrarel.common.messaging.tuple.Tuple2";
            AmfSerializationAssembly.Initialize();
            Assert.Equal(typeof(Tuple2), TypeRegistry.GetTypeFromClassName(name));
            // A type made here (so nobody else can register it) takes over Tuple2's name; a second
            // Initialize must not register Tuple2 again.
            var tb = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("AmfFake"), AssemblyBuilderAccess.Run)
                .DefineDynamicModule("AmfFake").DefineType("FakeTuple2", TypeAttributes.Public);
            tb.SetCustomAttribute(new CustomAttributeBuilder(typeof(RemoteClassAttribute).GetConstructor(Type.EmptyTypes),
                new object[0], new[] { typeof(RemoteClassAttribute).GetField("alias") }, new object[] { name }));
            var fake = tb.CreateType();
            // The fake type takes over Tuple2's name in the global registry.
            TypeRegistry.RegisterType(fake);
            try
            {
                AmfSerializationAssembly.Initialize();
                Assert.Equal(fake, TypeRegistry.GetTypeFromClassName(name));
            }
            finally { TypeRegistry.RegisterType(typeof(Tuple2)); }
        }

        [Fact]
        public void TraitReferencesDynamicMembersAndInterfaceCollectionsAreRead()
        {
            // A second Ext goes as trait reference 0 and the second node as 1, as any AMF3 reader counts;
            // each Ext takes an object slot too.
            var node = new AmfNode { Id = 3 };
            // Seq and IMap are interface-typed, so the reader must choose concrete collections to
            // fill them.
            var conv = new AmfConv { Seq = new List<string> { "a" }, IMap = new Dictionary<string, int> { { "k", 1 } } };
            var bytes = AmfUtils.Serialize(new object[] { new AmfExt { X = 1, Tag = "a" }, new AmfExt { X = 2, Tag = "b" }, node, new AmfNode { Id = 4 }, conv, node });
            Assert.Contains("0A-01-00-00-00-02-00-01-62", BitConverter.ToString(bytes));
            Assert.Contains("0A-05-04-04", BitConverter.ToString(bytes));
            var r = (object[])AmfUtils.Deserialize(bytes);
            Assert.Equal((1, 2, 3, 4), (((AmfExt)r[0]).X, ((AmfExt)r[1]).X, ((AmfNode)r[2]).Id, ((AmfNode)r[3]).Id));
            Assert.Equal(new[] { "a" }, ((AmfConv)r[4]).Seq);
            Assert.Equal(1, ((AmfConv)r[4]).IMap["k"]);
            // The node at index 5 is the one at index 2, so it comes back as the same instance
            // through an object reference.
            Assert.Same(r[2], r[5]);

            // Another writer's: Ext inline, Ext by trait reference 0, a dynamic anonymous object {k: 5}, then 7.
            var other = (object[])AmfUtils.Deserialize(Convert.FromHexString("090901" + "0A0719616D662E746573742E457874000000010001610101"
                + "0A01000000020001620101" + "0A0B01036B040501" + "0407"));
            Assert.Equal((2, "b"), (((AmfExt)other[1]).X, ((AmfExt)other[1]).Tag));
            Assert.Equal(5, ((ASObject)other[2])["k"]);
            Assert.Equal(7, other[3]);
        }

        [Theory]
        [InlineData(127, 2)]
        [InlineData(128, 3)]
        [InlineData(16384, 4)]
        [InlineData(2097152, 5)]
        [InlineData(-1, 5)]
        [InlineData(268435456, 9)]
        public void IntegersUse29BitsElseDouble(int value, int length)
        {
            // Written without a header: one marker byte and then the value. Tracing the cases: 127
            // fits 7 bits in one byte (2 in all), 128 needs two bytes (3), 16384 needs three (4),
            // and 2097152 and -1 need four (5). 268435456 is outside the 29-bit signed range, so
            // it goes as an 8-byte double (9).
            var bytes = AmfUtils.Serialize(value);
            Assert.Equal(length, bytes.Length);
            var r = AmfUtils.Deserialize(bytes);
            // Only the 9-byte case comes back as a double; the test converts it with
            // Convert.ToInt32 before comparing.
            Assert.Equal(length == 9 ? typeof(double) : typeof(int), r.GetType());
            Assert.Equal(value, Convert.ToInt32(r));
        }

        [Fact]
        public void NumbersAndContainersAreConvertedToTheFieldType()
        {
            var map = new Dictionary<string, int> { { "k", 9 } };
            // Each value has a different type from its target field. The double 3.0 goes into an
            // int, 3e9 into a long beyond int range, and the int 7 into a double. The string
            // "Green" maps to an enum by name and 2 maps by value to Blue, the third member.
            var source = new ASObject("amf.test.Conv")
            {
                { "I", 3.0 }, { "L", 3e9 }, { "F", 2.5 }, { "D", 7 }, { "S", 5 }, { "N", 4 }, { "E", "Green" }, { "E2", 2 },
                { "Names", new List<string> { "a", "b" } }, { "Fs", new object[] { 1, 2.5 } },
                { "LFs", new List<float> { 1.5f } }, { "Map", map }, { "Map2", map },
            };
            var r = RoundTrip<AmfConv>(source);
            Assert.Equal((3, 3000000000L, 2.5f, 7.0, (short)5, (int?)4), (r.I, r.L, r.F, r.D, r.S, r.N));
            Assert.Equal((AmfColor.Green, AmfColor.Blue), (r.E, r.E2));
            Assert.Equal(new[] { "a", "b" }, r.Names);
            // An object array of an int and a double becomes a float array.
            Assert.Equal(new[] { 1f, 2.5f }, r.Fs);
            Assert.Equal(new[] { 1.5f }, r.LFs);
            Assert.Equal(9L, r.Map["k"]);
            Assert.Same(r.Map, r.Map2);

            // A string read for an enum target is the enum member.
            var input = new Input(new AMFBinaryReader(new MemoryStream(AmfUtils.Serialize("Green"))));
            input.enforceAMF3();
            Assert.Equal(AmfColor.Green, new Deserializer().deserialize(input, typeof(AmfColor)));
        }

        [Fact]
        public void OutputMarksXmlAndResetStartsNewTables()
        {
            var stream = new MemoryStream();
            var output = new Output(new AMFBinaryWriter(stream));
            output.enforceAMF3();
            // Writing "x" again after reset gives the same inline bytes instead of a reference,
            // which shows reset cleared the tables.
            output.writeString("x");
            output.reset();
            output.writeString("x");
            output.writeXML("<a/>");
            Assert.Equal("06-03-78-06-03-78-0B-09-3C-61-2F-3E", BitConverter.ToString(stream.ToArray()));
            // Boolean is not a complex type and Array is, so only the second gets a
            // reference-table entry.
            Assert.False(DataTypes.isComplexType(DataTypes.CORE_BOOLEAN));
            Assert.True(DataTypes.isComplexType(DataTypes.CORE_ARRAY));
        }
    }
}
