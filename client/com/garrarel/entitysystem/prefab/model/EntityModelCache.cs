/*
 * Caches EntityModel objects keyed by EntityId and is reached through its Singleton base. Put
 * keeps one model per id: adding the same instance again does nothing, and adding a different
 * instance under an existing id throws. Single lookups return null for unknown ids, and list
 * lookups skip them. The dictionary-returning Get reports whether every requested id was found.
 * GetByOwnerId and GetByParentId scan every entry, so their cost grows with the size of the cache.
 */
using System;
using System.Collections.Generic;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.entitysystem.prefab.model
{
    /// <summary>
    /// Entity model cache class
    /// </summary>
    internal class EntityModelCache : Singleton<EntityModelCache>
    {
        /// <summary>
        /// Key matching relies on EntityId's Equals and GetHashCode.
        /// </summary>
        private Dictionary<EntityId, EntityModel> entityModelDictionary;

        public EntityModelCache()
        {
            entityModelDictionary = new Dictionary<EntityId, EntityModel>();
        }

        /// <summary>
        /// The setter ignores its key and stores under value.entityId. For example, cache[x] = m
        /// with m.entityId equal to y stores m under y. The getter returns null for a missing key.
        /// </summary>
        public EntityModel this[EntityId key]
        {
            get { return Get(key); }
            set { Put(value); }
        }

        public void Clear()
        {
            entityModelDictionary.Clear();
        }

        public bool ContainsKey(EntityId entityId)
        {
            if(entityId == null)
                throw new ArgumentNullException("entityId");

            return entityModelDictionary.ContainsKey(entityId);
        }

        public bool ContainsValue(EntityModel entityModel)
        {
            if(entityModel == null)
                throw new ArgumentNullException("entityModel");            

            return entityModelDictionary.ContainsValue(entityModel);
        }

        public EntityModel Get(EntityId entityId)
        {
            if(entityId == null)
                throw new ArgumentNullException("entityId");

            EntityModel entityModel;

            entityModelDictionary.TryGetValue(entityId, out entityModel);

            return entityModel;
        }

        /// <summary>
        /// Missing ids are skipped, so the result can be shorter than the input and its positions
        /// need not line up with the input. A null id throws ArgumentNullException through
        /// ContainsKey.
        /// </summary>
        public List<EntityModel> Get(IEnumerable<EntityId> entityIds)
        {
            if(entityIds == null)
                throw new ArgumentNullException("entityIds");

            var l = new List<EntityModel>();

            foreach(var et in entityIds)
            {
                if(ContainsKey(et))
                {
                    var entityModel = Get(et);
                    l.Add(entityModel);
                }
            }

            return l;
        }

        /// <summary>
        /// The out dictionary is always assigned and holds only the ids that were found. For ids
        /// {a, b} with only a cached, the dictionary is {a} and the method returns false. A
        /// repeated id in the input makes Add throw ArgumentException.
        /// </summary>
        public bool Get(IEnumerable<EntityId> entityIds, out Dictionary<EntityId, EntityModel> entityModelDict)
        {
            if(entityIds == null)
                throw new ArgumentNullException("entityIds");

            var result = true;

            entityModelDict = new Dictionary<EntityId, EntityModel>();

            foreach(var et in entityIds)
            {
                if(ContainsKey(et))
                {
                    var entityModel = Get(et);
                    entityModelDict.Add(et, entityModel);
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns all EntityModels which are mapped to the given ownerId and belong to the given databaseCollection.      
        /// </summary>
        /// <returns>A list with all matching EntityModels; empty when nothing is found.</returns>
        /// <param name="ownerId">EntityId of the owner of the entities.</param> 
        /// <param name="databaseCollection">Database collection where the entities can be found.</param> 
        public List<EntityModel> GetByOwnerId(EntityId ownerId, IDatabaseCollection databaseCollection)
        {
            if(ownerId == null)
                throw new ArgumentNullException("ownerId");

            if(databaseCollection == null)
                throw new ArgumentNullException("databaseCollection");

            var l = new List<EntityModel>();

            foreach(var entDic in entityModelDictionary)
            {
                // A model matches only if both tests pass: its ownerId equals ownerId under ==,
                // and its key's databaseCollection string equals the collection's canonical name.
                if(entDic.Value.ownerId == ownerId && entDic.Key.databaseCollection == databaseCollection.CollectionCanonicalName)
                {
                    l.Add(entDic.Value);
                }
            }

            return l;
        }

        public List<EntityModel> GetByParentId(EntityId parentId)
        {
            if(parentId == null)
                throw new ArgumentNullException("parentId");

            var l = new List<EntityModel>();

            foreach(var entDic in entityModelDictionary)
            {
                // Matches on the model's parentId alone, across all database collections.
                if(entDic.Value.parentId == parentId)
                {
                    l.Add(entDic.Value);
                }
            }

            return l;
        }

        public void Put(EntityModel entityModel)
        {
            if(entityModel == null)
                throw new ArgumentNullException("entityModel");

            if(entityModelDictionary.ContainsKey(entityModel.entityId))
            {
                // ReferenceEquals means a separate but equal copy of a cached model is rejected;
                // only the exact same instance is accepted again.
                if(!ReferenceEquals(entityModelDictionary[entityModel.entityId], entityModel))
                {
                    throw new ArgumentException("An different entityModel with the same key already exists in cache.");
                }
            }
            else
                entityModelDictionary.Add(entityModel.entityId, entityModel);
        }

        /// <summary>
        /// Models are added one at a time, so if one throws, the models before it stay in the
        /// cache.
        /// </summary>
        public void Put(IEnumerable<EntityModel> entityModels)
        {
            if(entityModels == null)
                throw new ArgumentNullException("entityModels");

            foreach(var e in entityModels)
            {
                Put(e);
            }
        }

        public void Remove(EntityModel entityModel)
        {
            if(entityModel == null)
                throw new ArgumentNullException("entityModel");

            // Removes by id, so whatever model is cached under that id is removed, even if it is a
            // different instance.
            Remove(entityModel.entityId);
        }

        public void Remove(IEnumerable<EntityModel> entityModels)
        {
            if(entityModels == null)
                throw new ArgumentNullException("entityModels");

            foreach(var e in entityModels)
            {
                Remove(e.entityId);
            }
        }

        public void Remove(EntityId entityId)
        {
            if(entityId == null)
                throw new ArgumentNullException("entityId");            

            // Dictionary.Remove returns false instead of throwing when the id is absent, so
            // removing an unknown id is a no-op.
            entityModelDictionary.Remove(entityId);
        }

        public void Remove(IEnumerable<EntityId> entityIds)
        {
            if(entityIds == null)
                throw new ArgumentNullException("entityIds");

            foreach(var e in entityIds)
            {
                Remove(e);
            }
        }

    }
}
