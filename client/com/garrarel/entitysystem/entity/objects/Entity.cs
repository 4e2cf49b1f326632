using System.Collections.Generic;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.entity.objects
{
    /// <summary>
    /// A concrete entity with child entities. Its members are public read/write properties, so
    /// Cloner copies the whole tree.
    /// </summary>
    public class Entity : IGameObject
    {
        public EntityId Id { get; set; }

        public EntityId ParentId { get; set; }

        public EntityId OwnerId { get; set; }

        public string Name { get; set; }

        public string PrefabName { get; set; }

        public List<object> Components { get; set; }

        public List<Entity> Children { get; set; }

        public List<KeyValue> KeyValueStore { get; set; }

        public Entity()
        {
            Components = new List<object>();
            Children = new List<Entity>();
            KeyValueStore = new List<KeyValue>();
        }

        IEnumerable<object> IEntity.Components
        {
            get { return Components; }
        }

        IEnumerable<IGameObject> IGameObject.Children
        {
            get { return Children; }
        }

        /// <summary>
        /// Gives this entity a new id in the same collection, and each child, in turn, a new id
        /// with this one as its parent id.
        /// </summary>
        public void Init()
        {
            Id = EntityId.NewId(Id == null ? null : Id.databaseCollection);

            foreach(var child in Children)
            {
                child.ParentId = Id;
                child.Init();
            }
        }
    }
}
