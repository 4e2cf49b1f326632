namespace com.garrarel.entitysystem.entity.messaging
{
    /// <summary>
    /// One entry of an entity's key-value store.
    /// </summary>
    public class KeyValue
    {
        public string key;

        public object value;
    }
}
