/*
 * Builds an in-memory model of an entity from a TransportEntity and answers queries for its data
 * components by type. Instantiate takes the identity fields and adopts the transport entity's
 * lists, and every lookup scans dataComponents in list order. A lookup either needs the exact
 * runtime type (strict, which the overloads without a flag pass) or accepts any type assignable to
 * the requested one. Dispose empties the lists and sets them to null, so it must be the last call
 * made on a model.
 */
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.prefab.model
{
    /// <summary>
    /// Entity model class
    /// </summary>
    internal class EntityModel : IDisposable
    {
        #region marshal by value properties

        public EntityId entityId;

        public EntityId ownerId;

        public EntityId parentId;

        public string name;

        public string prefabName;

        public List<object> dataComponents;

        internal List<KeyValue> keyValueStore;

        #endregion


        #region constructor / destructor

        /// <summary>
        /// Both lists start empty so a model made with new can be queried at once; in Instantiate
        /// the object initializer runs after this constructor and replaces both lists with the
        /// transport entity's.
        /// </summary>
        public EntityModel()
        {
            dataComponents = new List<object>();
            keyValueStore = new List<KeyValue>();
        }

        /// <summary>
        /// After this runs dataComponents is null, so a later lookup with a non-null type throws
        /// NullReferenceException instead of reporting no match.
        /// </summary>
        public void Dispose()
        {
            dataComponents.Clear();
            keyValueStore.Clear();
            entityId = null;
            parentId = null;
            name = null;
            prefabName = null;
            dataComponents = null;
            keyValueStore = null;
        }

        #endregion


        #region static methods

        /// <summary>
        /// The lists are assigned, not copied, so the model and the transport entity share them;
        /// Dispose on the model clears the transport entity's lists as well.
        /// </summary>
        public static EntityModel Instantiate(TransportEntity transportEntity)
        {
            // Reading the fields throws NullReferenceException when transportEntity is null, since
            // no argument check comes first.
            return new EntityModel
            {
                entityId = transportEntity.entityId,
                ownerId = transportEntity.ownerId,
                parentId = transportEntity.parentId,
                name = transportEntity.name,
                prefabName = transportEntity.prefabName,
                dataComponents = transportEntity.dataComponents,
                keyValueStore = transportEntity.keyValueStore
            };
        }

        /// <summary>
        /// Models come back in the same order as the input, one per element; the sequence itself
        /// must be non-null and a null element throws in the single-entity overload.
        /// </summary>
        public static List<EntityModel> Instantiate(IEnumerable<TransportEntity> transportEntities)
        {
            var l = new List<EntityModel>();

            foreach(var te in transportEntities)
            {
                var model = Instantiate(te);
                l.Add(model);
            }

            return l;
        }

        #endregion


        #region public methods

        /// <summary>
        /// Without the flag, the match is on the exact runtime type.
        /// </summary>
        public bool HasDataComponent(Type type)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            return GetDataComponent(type, true) != null;
        }

        public bool HasDataComponent(Type type, bool strictType)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            return GetDataComponent(type, strictType) != null;
        }

        /// <summary>
        /// The parameterless overload is strict, so a component whose type is a subclass of T is
        /// not found here.
        /// </summary>
        public T GetDataComponent<T>() where T: class
        {
            return GetDataComponent<T>(true);
        }

        public T GetDataComponent<T>(bool strictType) where T: class
        {
            var type = typeof(T);
            var dataComponent = GetDataComponent(type, strictType);
            // A missing component gives null from the lookup and the as cast keeps it null, so
            // callers check the result for null rather than catching an exception.
            return dataComponent as T;
        }

        public object GetDataComponent(Type type)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            return GetDataComponent(type, true);
        }

        /// <summary>
        /// Returns the first match in list order. Every entry must be non-null, since GetType is
        /// called on each one.
        /// </summary>
        public object GetDataComponent(Type type, bool strictType)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            // Both branches walk the same list; only the test on each entry differs.
            object dataCom;

            // Strict mode needs the exact runtime type; a subclass of type is not returned.
            if(strictType)
            {
                foreach(var com in dataComponents)
                {
                    dataCom = com;

                    // Example: asking for a base type Shape when the list holds only a Circle that
                    // derives from it finds nothing here, while the non-strict branch below
                    // returns the Circle.
                    if(type == dataCom.GetType())
                    {
                        return dataCom;
                    }
                }
            }
            else
            {
                foreach(var com in dataComponents)
                {
                    dataCom = com;

                    // Non-strict mode also accepts subclasses and implementers of type.
                    if(type.IsAssignableFrom(dataCom.GetType()))
                    {
                        return dataCom;
                    }
                }
            }
            
            // Reached on an empty list or when no entry matches in the chosen mode.
            return null;
        }

        public List<T> GetDataComponents<T>()
        {
            return GetDataComponents<T>(true);
        }

        /// <summary>
        /// Each match is cast to T; with matching by type this cast cannot fail for reference
        /// types.
        /// </summary>
        public List<T> GetDataComponents<T>(bool strictType)
        {
            var type = typeof(T);
            // This local hides the field of the same name; it holds only the matches, not the
            // model's whole list.
            var dataComponents = GetDataComponents(type, strictType);
            var l = new List<T>(dataComponents.Count);

            foreach(var dc in dataComponents)
            {
                l.Add((T) dc);
            }

            return l;
        }

        public List<object> GetDataComponents(Type type)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            return GetDataComponents(type, true);
        }

        /// <summary>
        /// Uses the same two matching rules as GetDataComponent but collects every match in list
        /// order instead of stopping at the first, returning an empty list, not null, when nothing
        /// matches.
        /// </summary>
        public List<object> GetDataComponents(Type type, bool strictType)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            var l = new List<object>();
            object dataCom;

            if(strictType)
            {
                foreach(var com in dataComponents)
                {
                    dataCom = com;

                    // Duplicates are kept: two components of the exact type both end up in the
                    // result.
                    if(type == dataCom.GetType())
                    {
                        l.Add(dataCom);
                    }
                }
            }
            else
            {
                foreach(var com in dataComponents)
                {
                    dataCom = com;

                    if(type.IsAssignableFrom(dataCom.GetType()))
                    {
                        l.Add(dataCom);
                    }
                }
            }

            return l;
        }

        #endregion

    }
}
