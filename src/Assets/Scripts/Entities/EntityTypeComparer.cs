/*
 * Compares entity types by value and hashes them by their integer value, with one shared instance
 * in Global.
 */
using System.Collections.Generic;

public class EntityTypeComparer : IEqualityComparer<EntityType>
{
    public static EntityTypeComparer Global = new EntityTypeComparer();

    public bool Equals(EntityType x, EntityType y)
    {
        return x == y;
    }

    public int GetHashCode(EntityType obj)
    {
        return (int)obj;
    }
}
