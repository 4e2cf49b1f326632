using System.Collections.Generic;

namespace com.garrarel.entitysystem.entity.messaging
{
    /// <summary>
    /// An entity's values as they travel between server and client.
    /// </summary>
    public class TransportEntity
    {
        public EntityId entityId;

        public EntityId ownerId;

        public EntityId parentId;

        public string name;

        public string prefabName;

        public List<object> dataComponents;

        public List<KeyValue> keyValueStore;

        public TransportEntity()
        {
            dataComponents = new List<object>();
            keyValueStore = new List<KeyValue>();
        }
    }
}
