namespace com.garrarel.entitysystem.entity.collection
{
    /// <summary>
    /// A database collection that entities are kept in; its canonical name is the one entity ids
    /// carry.
    /// </summary>
    public interface IDatabaseCollection
    {
        string CollectionCanonicalName { get; }
    }
}
