/*
 * Exercises prefab snapshots, the entity prefab adaptor, the entity model cache and data-component
 * lookups, all through small entities built by Make. Each Make call gives its entity a new id in
 * the "entities" collection and uses the prefab name as the live name too. Copy produces an equal
 * but distinct EntityId, so lookups through it show that the cache matches ids by value. Tests
 * that register adaptors with the PrefabManager singleton, or put models in the EntityModelCache
 * singleton, remove them again so later tests start without them.
 */
using System;
using System.Linq;
using allalor.common.typeregistry;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.entitysystem.prefab;
using com.garrarel.entitysystem.prefab.adaptor;
using com.garrarel.entitysystem.prefab.model;
using com.garrarel.snowstorm.template;
using Xunit;

namespace Client.Tests
{
    public class PrefabTests
    {
        /// <summary>
        /// The alias, not the full type name, is the canonical name the first test expects for this
        /// component.
        /// </summary>
        [RemoteClass(alias = "prefabtests.Health")]
        public class Health { public int points; }
        /// <summary>
        /// Armor is a Health, which lets the theory tell exact-type lookups from lookups that
        /// accept subclasses.
        /// </summary>
        public class Armor : Health { }
        public class Skin : Template { }
        /// <summary>
        /// Look counts as a template component because its property is typed as a Template
        /// subclass.
        /// </summary>
        public class Look { public Skin Skin { get; set; } }
        /// <summary>
        /// The property is declared as Template itself, which the third test expects not to count
        /// as a template component.
        /// </summary>
        public class PlainTemplateHolder { public Template Any { get; set; } }
        /// <summary>
        /// Supplies the "entities" collection name that GetByOwnerId filters on.
        /// </summary>
        private class Collection : IDatabaseCollection { public string CollectionCanonicalName { get { return "entities"; } } }

        private static Entity Make(string prefabName, params object[] components)
        {
            var e = new Entity { Id = EntityId.NewId("entities"), Name = prefabName, PrefabName = prefabName };
            e.Components.AddRange(components);
            return e;
        }

        /// <summary>
        /// Gives an equal-valued id that is a separate instance from the one the cache stored.
        /// </summary>
        private static EntityId Copy(EntityId id)
        {
            return new EntityId { objectId = id.objectId, databaseCollection = id.databaseCollection };
        }

        [Fact]
        public void PrefabsDescribeTheHierarchyBreadthFirst()
        {
            Entity r = Make("R", new Health { points = 10 }, new Look { Skin = new Skin() }), a = Make("A"), b = Make("B"), c = Make("C");
            // The live name differs from the prefab name, so the asserted names show that the
            // snapshot takes PrefabName.
            r.Name = "r-live";
            // C sits under A, one level below A and B, so breadth-first order gives R, A, B, C
            // where depth-first would give R, A, C, B.
            a.Children.Add(c);
            r.Children.AddRange(new[] { a, b });
            r.Init();

            var prefabs = Prefab.Instantiate(r, true);

            Assert.Equal(new[] { "R", "A", "B", "C" }, prefabs.Select(p => p.name));
            Assert.Equal(r.Id, prefabs[0].id);
            // The parents follow the same order: A and B point at r and C points at a.
            Assert.Equal(new[] { r.Id, r.Id, a.Id }, prefabs.Skip(1).Select(p => p.parentId));
            Assert.IsType<Health>(Assert.Single(prefabs[0].dataComponents));
            Assert.IsType<Look>(Assert.Single(prefabs[0].templateComponents));
            // The names follow component order, with the alias for Health and the full name for
            // Look.
            Assert.Equal(new[] { "prefabtests.Health", typeof(Look).FullName }, prefabs[0].componentCanonicalNames);
            Assert.Equal(typeof(Skin).FullName, prefabs[0].templateComponentCanonicalName);
            // A has no components, so it has no template component name.
            Assert.Null(prefabs[1].templateComponentCanonicalName);
        }

        [Fact]
        public void PrefabListSkipsNullsAndWalksChildrenOnlyWhenAsked()
        {
            var r = Make("R");
            r.Children.Add(Make("A"));

            // The nulls are dropped, and without the flag only the listed roots appear, so A is
            // missing from the first call.
            Assert.Equal(new[] { "R", "B" }, Prefab.Instantiate(new IEntity[] { null, r, Make("B") }).Select(p => p.name));
            Assert.Equal(new[] { "R", "A" }, Prefab.Instantiate(new IEntity[] { r, null }, true).Select(p => p.name));
        }

        [Fact]
        public void PropertyDeclaredAsTemplateItselfIsNoTemplateComponent()
        {
            var e = Make("E", new PlainTemplateHolder { Any = new Skin() });

            Assert.Null(Prefab.GetTemplateType(e));
            // The single-entity overload returns one prefab.
            var p = Prefab.Instantiate(e);
            Assert.Single(p.dataComponents);
            Assert.Empty(p.templateComponents);
        }

        [Fact]
        public void AdaptorHandsOutInitialisedClonesAndReconstructsFromTransport()
        {
            var adaptor = new EntityPrefabAdaptor();
            PrefabManager.Instance.AddAdaptor(adaptor);
            try
            {
                var prefab = Make("Ship", new Health { points = 5 });
                prefab.Children.Add(Make("Hull"));
                var prefabId = prefab.Id;
                adaptor.AddPrefab(prefab);

                // The test expects a deep clone: a separate component copy, a new id in the same
                // collection, children re-parented to the clone, and the stored prefab left as it
                // was.
                var clone = (Entity) adaptor.Instantiate("Ship");

                Assert.NotSame(prefab, clone);
                Assert.NotSame(prefab.Components[0], clone.Components[0]);
                Assert.Equal(5, ((Health) clone.Components[0]).points);
                Assert.NotEqual(prefabId, clone.Id);
                Assert.Equal("entities", clone.Id.databaseCollection);
                Assert.Equal(clone.Id, clone.Children[0].ParentId);
                Assert.Same(prefab, adaptor.GetPrefab("Ship"));
                Assert.Equal(prefabId, prefab.Id);

                // Id, name and components come from the transport entity, while the children come
                // from the stored "Ship" prefab.
                var te = new TransportEntity { entityId = EntityId.NewId("entities"), name = "ship-1", prefabName = "Ship" };
                te.dataComponents.Add(new Health { points = 9 });
                var rebuilt = (Entity) adaptor.Reconstruct(te);

                Assert.Equal(te.entityId, rebuilt.Id);
                Assert.Equal("ship-1", rebuilt.Name);
                // Single shows that the transport components replace the prefab's components
                // rather than being added to them.
                Assert.Equal(9, ((Health) Assert.Single(rebuilt.Components)).points);
                Assert.Equal(te.entityId, rebuilt.Children[0].ParentId);
                Assert.Equal(5, ((Health) prefab.Components[0]).points);
            }
            finally
            {
                PrefabManager.Instance.RemoveAdaptor(adaptor);
            }
        }

        [Fact]
        public void AdaptorRefusesNamesHeldByAnyRegisteredAdaptor()
        {
            EntityPrefabAdaptor first = new EntityPrefabAdaptor(), second = new EntityPrefabAdaptor();
            first.AddPrefab(Make("Tree"));
            // Both adds succeed while neither adaptor is registered.
            second.AddPrefab(Make("Tree"));
            PrefabManager.Instance.AddAdaptor(first);
            try
            {
                // Once first is registered, "Tree" is refused for any other adaptor, including a
                // brand-new one.
                var ex = Assert.Throws<ArgumentException>(() => second.AddPrefab(Make("Tree")));
                Assert.Contains("already register", ex.Message);
                Assert.Throws<ArgumentException>(() => new EntityPrefabAdaptor().AddPrefab(Make("Tree")));
            }
            finally
            {
                PrefabManager.Instance.RemoveAdaptor(first);
            }
        }

        [Fact]
        public void AdaptorFindsAndRemovesByNameAndInstanceAndThrowsOnUnknownNames()
        {
            var adaptor = new EntityPrefabAdaptor();
            Entity rock = Make("Rock"), bush = Make("Bush");
            adaptor.AddPrefab(rock);
            adaptor.AddPrefab(bush);

            // Lookup and removal work either by instance or by name.
            Assert.True(adaptor.HasPrefab(rock));
            adaptor.RemovePrefab(rock);
            adaptor.RemovePrefab("Bush");

            Assert.False(adaptor.HasPrefab("Rock"));
            Assert.False(adaptor.HasPrefab(bush));
            Assert.Null(adaptor.GetPrefab("Bush"));
            Assert.Contains("prefabName=Rock", Assert.Throws<ArgumentException>(() => adaptor.Instantiate("Rock")).Message);
            Assert.Throws<ArgumentException>(() => adaptor.Reconstruct(new TransportEntity { prefabName = "Bush" }));
        }

        [Fact]
        public void ModelsFromTransportEntitiesAreCachedAndFoundByOwnerAndParent()
        {
            var cache = EntityModelCache.Instance;
            // Clears entries that other tests left in the shared cache.
            cache.Clear();
            EntityId owner = EntityId.NewId("players"), parent = EntityId.NewId("entities");
            // Model 0 is in "entities" with a parent, model 1 is in "entities" with no parent, and
            // model 2 is in "items" with the same parent.
            var tes = new[] { ("entities", parent), ("entities", null), ("items", parent) }
                .Select(t => new TransportEntity { entityId = EntityId.NewId(t.Item1), ownerId = owner, parentId = t.Item2 }).ToList();
            var models = EntityModel.Instantiate(tes);

            cache.Put(models);

            Assert.Same(models[1], cache.Get(Copy(tes[1].entityId)));
            // The owner lookup keeps only the "entities" collection, so models 0 and 1 are found;
            // the parent lookup has no collection filter, so models 0 and 2 are found.
            Assert.Equal(new[] { models[0], models[1] }, cache.GetByOwnerId(Copy(owner), new Collection()));
            Assert.Equal(new[] { models[0], models[2] }, cache.GetByParentId(Copy(parent)));
            cache.Remove(models[0]);
            Assert.False(cache.ContainsKey(tes[0].entityId));
        }

        [Fact]
        public void CacheRefusesAnotherModelUnderAnExistingId()
        {
            var cache = EntityModelCache.Instance;
            var model = new EntityModel { entityId = EntityId.NewId("entities") };
            cache.Put(model);
            // Putting the same instance twice is accepted; only a different model under an equal
            // id throws, and the original stays in place.
            cache.Put(model);

            Assert.Throws<ArgumentException>(() => cache.Put(new EntityModel { entityId = Copy(model.entityId) }));
            Assert.Same(model, cache[model.entityId]);
            cache.Remove(model.entityId);
        }

        [Theory]
        [InlineData(true, typeof(Health), 1)]
        [InlineData(false, typeof(Armor), 2)]
        public void DataComponentLookupsAreExactWhenStrict(bool strict, Type firstFound, int healthCount)
        {
            // With Armor, Health and a string, strict mode matches only the exact Health (count
            // 1), while non-strict mode finds Armor first and counts both (2); the string never
            // matches.
            var model = EntityModel.Instantiate(new TransportEntity());
            model.dataComponents.AddRange(new object[] { new Armor(), new Health(), "other" });

            Assert.IsType(firstFound, model.GetDataComponent(typeof(Health), strict));
            Assert.Equal(healthCount, model.GetDataComponents<Health>(strict).Count);
            Assert.True(model.HasDataComponent(typeof(Health), strict));
        }
    }
}
