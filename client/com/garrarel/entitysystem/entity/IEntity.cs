using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
    /// <summary>
    /// An entity: its ids, its own name, the name of the prefab it was made from, and its
    /// components.
    /// </summary>
    public interface IEntity
    {
        EntityId Id { get; }

        EntityId ParentId { get; }

        string Name { get; }

        string PrefabName { get; }

        IEnumerable<object> Components { get; }
    }
}
