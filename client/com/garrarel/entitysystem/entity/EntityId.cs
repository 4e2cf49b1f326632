/*
 * Identifies an entity by its database id together with its collection name, using value equality
 * over both parts so that the == and != operators and hash-based collections agree.
 */
using System;
using org.bson.types;

namespace com.garrarel.entitysystem.entity
{
    /// <summary>
    /// Id of an entity: a database id and the canonical name of the collection the entity is kept
    /// in. Equal when both are equal.
    /// </summary>
    public class EntityId : IEquatable<EntityId>
    {
        public ObjectId objectId;

        public string databaseCollection;

        public static EntityId NewId(string databaseCollection)
        {
            return new EntityId { objectId = ObjectId.GenerateNewId(), databaseCollection = databaseCollection };
        }

        public bool Equals(EntityId other)
        {
            // The static object.Equals compares the ids, so two null ids match instead of
            // throwing.
            return !ReferenceEquals(other, null) && Equals(objectId, other.objectId) && databaseCollection == other.databaseCollection;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EntityId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(objectId, databaseCollection);
        }

        public static bool operator ==(EntityId a, EntityId b)
        {
            // Checks the left side for null before calling Equals, so null == null is true and
            // null == id is false.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(EntityId a, EntityId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            // Puts the collection first, then a colon, then the id.
            return string.Format("{0}:{1}", databaseCollection, objectId);
        }
    }
}
