/*
 * Serves as a base for entities whose equality and hash code depend only on UniqueId, so instances
 * with equal ids compare equal, even when they are different subclasses.
 */
using System;

namespace AgentModel
{
    public abstract class Entity<TUniqueId>: IEquatable<Entity<TUniqueId>>
    {
        public abstract TUniqueId UniqueId { get; }

        public override bool Equals(object? obj)
            => obj is Entity<TUniqueId> entity && Equals(entity);

        public bool Equals(Entity<TUniqueId>? other)
        {
            return other is not null && UniqueId.Equals(other.UniqueId);
        }

        public override int GetHashCode()
        {
            return UniqueId.GetHashCode();
        }

        public static bool operator ==(Entity<TUniqueId>? left, Entity<TUniqueId>? right)
        {
            // Static object.Equals treats two nulls as equal and a single null as unequal before
            // it calls the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Entity<TUniqueId>? left, Entity<TUniqueId>? right)
        {
            return !(left == right);
        }
    }
}
