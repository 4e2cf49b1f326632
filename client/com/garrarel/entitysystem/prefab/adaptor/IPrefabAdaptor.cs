namespace com.garrarel.entitysystem.prefab.adaptor
{
    /// <summary>
    /// Keeps prefabs by name; registered with PrefabManager.
    /// </summary>
    public interface IPrefabAdaptor
    {
        bool HasPrefab(string prefabName);
    }
}
