using System;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.entitysystem.prefab.adaptor
{
    /// <summary>
    /// Keeps prefabs by name and makes entities from them; registered with PrefabManager.
    /// </summary>
    public interface IPrefabAdaptor
    {
        void AddPrefab(IEntity prefab);

        IEntity GetPrefab(string prefabName);

        bool HasPrefab(IEntity prefab);

        bool HasPrefab(string prefabName);

        void RemovePrefab(IEntity prefab);

        void RemovePrefab(string prefabName);

        Type PrefabType { get; }

        IEntity Instantiate(string prefabName);

        IEntity Reconstruct(TransportEntity transportEntity);
    }
}
