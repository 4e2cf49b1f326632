using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using allalor.common.typeregistry;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity.objects;
using com.garrarel.snowstorm.template;

namespace com.garrarel.entitysystem.entity
{
    /// <summary>
    /// Sorts an entity's components and writes transport values onto entities. A template
    /// component has a property whose type derives from Template; every other component is a data
    /// component.
    /// </summary>
    public static class EntityUtility
    {
        public static List<object> GetDataComponents(IEntity entity)
        {
            return entity.Components.Where(c => !IsTemplateComponent(c)).ToList();
        }

        public static List<object> GetTemplateComponents(IEntity entity)
        {
            return entity.Components.Where(IsTemplateComponent).ToList();
        }

        /// <summary>
        /// The registered class name of each component, in component order.
        /// </summary>
        public static List<string> GetRemoteClassCNames(IEntity entity)
        {
            var l = new List<string>();

            foreach(var c in entity.Components)
            {
                TypeRegistry.RegisterType(c.GetType());
                l.Add(TypeRegistry.GetRegisteredClassName(c.GetType()));
            }

            return l;
        }

        /// <summary>
        /// Writes the transport entity's ids, names and key values onto the entity; each transport
        /// data component replaces the entity's component of the same type, or is added. The
        /// children are pointed at the entity's new id.
        /// </summary>
        public static void SynchroniseEntity(TransportEntity transportEntity, IEntity entity)
        {
            var e = (Entity) entity;
            e.Id = transportEntity.entityId;
            e.OwnerId = transportEntity.ownerId;
            e.ParentId = transportEntity.parentId;
            e.Name = transportEntity.name;
            e.PrefabName = transportEntity.prefabName;
            e.KeyValueStore = transportEntity.keyValueStore;

            foreach(var dc in transportEntity.dataComponents)
            {
                var i = e.Components.FindIndex(c => c.GetType() == dc.GetType());

                if(i >= 0)
                    e.Components[i] = dc;
                else
                    e.Components.Add(dc);
            }

            foreach(var child in e.Children)
            {
                child.ParentId = e.Id;
            }
        }

        private static bool IsTemplateComponent(object component)
        {
            var pis = component.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            return pis.Any(p => p.PropertyType.IsSubclassOf(typeof(Template)));
        }
    }
}
