using System;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.entitysystem.prefab.adaptor
{
    /// <summary>
    /// Keeps prefabs by name; registered with PrefabManager.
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
    }
}
