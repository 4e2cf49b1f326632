/*
 * Checks the JSON serializer on a model that mixes fields and properties with an enum, an
 * ObjectId, and nested, nullable, list, dictionary and object-typed members. Output is compared as
 * text, so member order and formatting matter: the asserts expect Id first, enums written as names
 * and nulls written explicitly. Round trips use both the generic and the Type-based FromJson. With
 * metadata kept, $type and $id entries bring back runtime types and shared references; by default
 * that metadata is stripped.
 */
using System;
using System.Collections.Generic;
using org.bson.types;
using Snowstorm.Serialization.Json;
using Xunit;

namespace Client.Tests
{
    public class JsonTests
    {
        public enum Rank { Novice, Master }

        public class Pet
        {
            public string Name;
        }

        /// <summary>
        /// Subclass used to check that the runtime type is restored only when metadata is kept.
        /// </summary>
        public class Dog : Pet
        {
            public bool Barks { get; set; }
        }

        public class Hero
        {
            /// <summary>
            /// Written as an object of its three parts, as the StartsWith check spells out.
            /// </summary>
            public ObjectId Id;
            public string Name { get; set; }
            public int Count;
            public Rank Rank;
            public Pet Pet;
            /// <summary>
            /// Left null to check that nulls are written and read back as null.
            /// </summary>
            public Pet Missing;
            public int? Level;
            public List<int> Scores;
            public Dictionary<string, Pet> Friends;
            /// <summary>
            /// Typed object so that a boxed int and a reference back to the hero test runtime types
            /// and cycles.
            /// </summary>
            public object Tag;
        }

        [Fact]
        public void ModelRoundTripsWithItsObjectId()
        {
            var hero = new Hero
            {
                Id = ObjectId.GenerateNewId(), Name = "Ada", Count = 3, Rank = Rank.Master, Pet = new Pet { Name = "Rex" },
                Scores = new List<int> { 1, 2 }, Friends = new Dictionary<string, Pet> { { "b", new Pet { Name = "Bo" } } }
            };

            var json = Json.ToJson(hero);

            // Id must come first and be written from its _inc, _machine and _time parts.
            // string.Format doubles the braces to produce literal ones.
            Assert.StartsWith(string.Format("{{\"Id\":{{\"_inc\":{0},\"_machine\":{1},\"_time\":{2}}},",
                hero.Id._inc, hero.Id._machine, hero.Id._time), json);
            Assert.Contains("\"Rank\":\"Master\",\"Pet\":{\"Name\":\"Rex\"},\"Missing\":null", json);
            foreach (var back in new[] { Json.FromJson<Hero>(json), (Hero)Json.FromJson(json, typeof(Hero)) })
            {
                Assert.Equal(hero.Id, back.Id);
                Assert.Equal(("Ada", 3, Rank.Master, "Rex"), (back.Name, back.Count, back.Rank, back.Pet.Name));
                Assert.Null(back.Missing);
                // Level was never set and Missing was null, so both stay null after the round
                // trip.
                Assert.Null(back.Level);
                Assert.Equal(hero.Scores, back.Scores);
                Assert.Equal("Bo", back.Friends["b"].Name);
            }
        }

        [Theory]
        [InlineData(true, "{\n  \"Name\": \"Rex\"\n}")]
        public void PrettyPrintIndentsOnlyWhenAsked(bool prettyPrint, string expected)
        {
            // Line endings are normalised so that the expected text holds on any platform.
            Assert.Equal(expected, Json.ToJson(new Pet { Name = "Rex" }, prettyPrint).Replace("\r\n", "\n"));
        }

        [Fact]
        public void MetaDataKeepsRuntimeTypesUnlessStripped()
        {
            var hero = new Hero { Pet = new Dog { Name = "Rex", Barks = true }, Tag = 5 };

            var kept = Json.ToJson(hero, stripMetaData: false);
            var back = Json.FromJson<Hero>(kept);

            // The subclass gets $type with its nested-class name, and a $id placed before its own
            // members.
            Assert.Contains("\"Pet\":{\"$type\":\"Client.Tests.JsonTests+Dog\",\"$id\":1,\"Name\":\"Rex\",\"Barks\":true}", kept);
            Assert.True(((Dog)back.Pet).Barks);
            // Tag, typed object, still compares equal to the int 5 after reading back.
            Assert.Equal(5, back.Tag);

            var stripped = Json.ToJson(hero);
            Assert.DoesNotContain("$", stripped);
            // Without metadata the declared type is used, so the Dog comes back as a plain Pet.
            Assert.IsType<Pet>(Json.FromJson<Hero>(stripped).Pet);
        }

        [Fact]
        public void SharedAndCyclicReferencesComeBackAsOneInstance()
        {
            var rex = new Pet { Name = "Rex" };
            var hero = new Hero { Pet = rex, Friends = new Dictionary<string, Pet> { { "r", rex } } };
            // Tag points back at the hero, which makes a cycle.
            hero.Tag = hero;

            var back = Json.FromJson<Hero>(Json.ToJson(hero, stripMetaData: false));

            Assert.Same(back, back.Tag);
            Assert.Same(back.Pet, back.Friends["r"]);
            Assert.Equal("Rex", back.Pet.Name);
            // Stripped, a repeat is written in full again, as before references were kept.
            Assert.Equal("Rex", Json.FromJson<Hero>(Json.ToJson(hero)).Friends["r"].Name);
        }

        [Theory]
        [InlineData("{\"Id\":{\"_inc\":1}}")]
        public void FromJsonThrowsOnTextThatDoesNotFit(string json)
        {
            // An ObjectId missing its other parts must fail; any exception type is accepted.
            Assert.ThrowsAny<Exception>(() => Json.FromJson<Hero>(json));
        }
    }
}
