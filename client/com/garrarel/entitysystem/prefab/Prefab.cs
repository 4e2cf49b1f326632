/*
 * Captures entities as serializable snapshot records: each record holds the id, parent id, prefab
 * name, data and template component lists, and component class names. The public Instantiate
 * overloads check their arguments and then snapshot either one entity or, when includeChildren is
 * set and the entity is an IGameObject, every node of its child tree. GetTemplateType finds a
 * Template-derived property type by reflection. Instantiate_private registers that type with
 * TypeRegistry so it can store the registered class name in the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.garrarel.entitysystem.entity;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem.prefab
{
    [Serializable]
    public class Prefab
    {
        public EntityId id;

        public EntityId parentId;

        public string name;

        public string templateComponentCanonicalName;

        public List<object> templateComponents;

        public List<object> dataComponents;

        public List<string> componentCanonicalNames;

        #region static methods
        #region Instantiate(IEntity e, [...])

        public static Prefab Instantiate(IEntity entity)
        {
            if(entity == null)
                throw new ArgumentNullException("entity");

            return Instantiate_private(entity);
        }

        /// <summary>
        /// If includeChildren is set but the entity is not an IGameObject, the result is a
        /// one-element list, the same as the single-entity overload.
        /// </summary>
        public static List<Prefab> Instantiate(IEntity entity, bool includeChildren)
        {
            if(entity == null)
                throw new ArgumentNullException("entity");

            var l = new List<Prefab>();

            if(includeChildren && (entity as IGameObject) != null)
            {
                l.AddRange(Instantiate_private((IGameObject) entity));
            }
            else
            {
                l.Add(Instantiate_private(entity));
            }

            return l;
        }

        #endregion

        #region Instantiate(IEnumerable<IEntity> entities, [...])

        public static List<Prefab> Instantiate(IEnumerable<IEntity> entities)
        {
            if(entities == null)
                throw new ArgumentNullException("entities");

            return Instantiate(entities, false);
        }

        public static List<Prefab> Instantiate(IEnumerable<IEntity> entities, bool includeChildren)
        {
            if(entities == null)
                throw new ArgumentNullException("entities");

            var l = new List<Prefab>();

            foreach(var e in entities)
            {
                // Null entries are skipped, while the single-entity overloads throw on null.
                if(e == null) 
                {
                    continue;
                }

                if(includeChildren && (e as IGameObject) != null)
                {
                    l.AddRange(Instantiate_private((IGameObject)e));
                }
                else
                {
                    l.Add(Instantiate_private(e));
                }
            }

            return l;
        }

        #endregion

        /// <summary>
        /// Builds one record per entity. templateComponentCanonicalName stays null when
        /// GetTemplateType finds no template property.
        /// </summary>
        private static Prefab Instantiate_private(IEntity entity)
        {
            if(entity == null)
                throw new ArgumentNullException("entity");

            var prefab = new Prefab();
            prefab.id = entity.Id;
            prefab.parentId = entity.ParentId;
            prefab.name = entity.PrefabName;
            prefab.dataComponents = EntityUtility.GetDataComponents(entity);
            prefab.templateComponents = EntityUtility.GetTemplateComponents(entity);
            prefab.componentCanonicalNames = EntityUtility.GetRemoteClassCNames(entity);

            var templType = GetTemplateType(entity);

            if(templType != null)
            {
                // The type is registered before GetRegisteredClassName is called on it, so the
                // lookup is made for a type already known to the registry.
                TypeRegistry.RegisterType(templType);
                prefab.templateComponentCanonicalName = TypeRegistry.GetRegisteredClassName(templType);
            }

            return prefab;
        }

        /// <summary>
        /// Walks the tree breadth-first, using the list as a queue by taking from index 0. For a
        /// root A with children B and C, where B has child D, the records come out in the order A,
        /// B, C, D, so each parent comes before its children.
        /// </summary>
        private static List<Prefab> Instantiate_private(IGameObject gameObject)
        {
            if(gameObject == null)
                throw new ArgumentNullException("gameObject");

            var l = new List<Prefab>();
            var entQueue = new List<IGameObject>(){ gameObject };

            while(entQueue.Count > 0)
            {
                var current = entQueue[0];
                entQueue.RemoveAt(0);

                entQueue.AddRange(current.Children);
                l.Add(Instantiate_private((IEntity) current));
            }

            return l;
        }

        /// <summary>
        /// Returns the type of Template that is contained within a IEntity
        /// </summary>
        /// <returns>
        /// the type of Template, returns NULL if the IEntity contains no Template.
        /// </returns>
        public static Type GetTemplateType(IEntity entity)
        {
            foreach(var dc in entity.Components)
            {
                // The scan includes non-public instance properties, so a template held in a
                // private property is still found.
                var pis = dc.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

                // IsSubclassOf is false for Template itself, so a property typed exactly as
                // Template does not match. The first matching property of the first matching
                // component wins.
                var info = pis.Where(p => p.PropertyType.IsSubclassOf(typeof(com.garrarel.snowstorm.template.Template))).FirstOrDefault();

                if(info != null)
                {
                    return info.PropertyType;
                }
            }

            return null;
        }
        #endregion
    }
}
