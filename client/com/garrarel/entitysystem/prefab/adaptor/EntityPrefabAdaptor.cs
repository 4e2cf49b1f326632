/*
 * Keeps prototype entities in a dictionary keyed by each entity's Name and creates new entities
 * from them. Instantiate clones the stored prototype with Cloner and calls Init on the copy.
 * Reconstruct first calls Instantiate, then copies state from a TransportEntity onto the new
 * entity through EntityUtility.SynchroniseEntity. Dispose clears the dictionary and sets it to
 * null, so any call made afterwards throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;
using allalor.common.patterns;
using Snowstorm.Serialization.Amf;
using com.garrarel.entitysystem.entity.objects;

namespace com.garrarel.entitysystem.prefab.adaptor
{
    public class EntityPrefabAdaptor : IPrefabAdaptor, IDisposable
    {
        private Dictionary<string, IEntity> prefabDictionary;

        public EntityPrefabAdaptor()
        {
            prefabDictionary = new Dictionary<string, IEntity>();
        }

        public void Dispose()
        {
            prefabDictionary.Clear();
            prefabDictionary = null;
        }

        #region IPrefabAdaptor implementation

        public void AddPrefab(IEntity prefab)
        {
            if(prefab == null)
                throw new ArgumentNullException("prefab");

            // The duplicate check asks PrefabManager.Instance, not the local dictionary. If the
            // name is already held here, Dictionary.Add still throws ArgumentException.
            if(PrefabManager.Instance.HasPrefab(prefab.Name))
                throw new ArgumentException(string.Format("A Prefab is already register under the name='{0}'", prefab.Name));

            prefabDictionary.Add(prefab.Name, prefab);
        }

        public IEntity GetPrefab(string prefabName)
        {
            if(string.IsNullOrEmpty(prefabName))
                throw new ArgumentNullException("prefabName");

            IEntity prefab;

            // An unknown name leaves prefab at its default, so the method returns null rather than
            // throwing.
            prefabDictionary.TryGetValue(prefabName, out prefab);

            return prefab;
        }

        public bool HasPrefab(IEntity prefab)
        {
            if(prefab == null)
                throw new ArgumentNullException("prefab");            

            // ContainsValue scans every stored entry, so the cost grows linearly with the number
            // of prefabs.
            return prefabDictionary.ContainsValue(prefab);
        }

        public bool HasPrefab(string prefabName)
        {
            if(string.IsNullOrEmpty(prefabName))
                throw new ArgumentNullException("prefabName");

            return prefabDictionary.ContainsKey(prefabName);
        }

        public void RemovePrefab(IEntity prefab)
        {
            if(prefab == null)
                throw new ArgumentNullException("prefab");

            // Removal goes by Name, so it removes whatever entity is stored under that name, even
            // if it is a different object. An unknown name is a no-op.
            prefabDictionary.Remove(prefab.Name);
        }

        public void RemovePrefab(string prefabName)
        {
            if(string.IsNullOrEmpty(prefabName))
                throw new ArgumentNullException("prefabName");

            prefabDictionary.Remove(prefabName);
        }

        public Type PrefabType
        {
            get
            {
                return typeof(IEntity);
            }
        }

        #endregion


        #region IEntityPrefab implementation

        public IEntity Instantiate(string prefabName)
        {
            if(String.IsNullOrEmpty(prefabName))
                throw new ArgumentNullException("prefabName");

            if(!HasPrefab(prefabName))
                throw new ArgumentException(String.Format("Prefab not found for prefabName={0}", prefabName));

            // The cast throws InvalidCastException if the stored prototype is an IEntity that is
            // not an Entity.
            var prefab = (Entity) GetPrefab(prefabName);
            var entity = Cloner.Clone(prefab);
            // Init runs on the clone, not on the stored prototype.
            entity.Init();

            return entity;
        }

        public IEntity Reconstruct(TransportEntity transportEntity)
        {
            if(transportEntity == null)
                throw new ArgumentNullException("transportEntity");

            if(!HasPrefab(transportEntity.prefabName))
                throw new ArgumentException(String.Format("Prefab not found for prefabName={0}", transportEntity.prefabName));

            var entity = Instantiate(transportEntity.prefabName);
            // Synchronisation runs after Init, so the transported values are applied on top of the
            // freshly initialised state.
            EntityUtility.SynchroniseEntity(transportEntity, entity);

            return entity;
        }

        #endregion

    }
}
