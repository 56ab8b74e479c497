/*
 * Combines specifications with a logical AND. IsSatisfied checks them in the given order, stops at
 * the first false, and returns true when none were given.
 */
using System.Linq;

namespace AgentModel
{
    public sealed class AndSpecification<T> : ISpecification<T>
    {
        private readonly ISpecification<T>[] _specifications;

        public AndSpecification(params ISpecification<T>[] specifications)
            => _specifications = specifications;

        public bool IsSatisfied(T entity)
            => _specifications.All(item => item.IsSatisfied(entity));
    }
}
