using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity
{
    /// <summary>
    /// An entity that holds child entities.
    /// </summary>
    public interface IGameObject : IEntity
    {
        IEnumerable<IGameObject> Children { get; }
    }
}
