/*
 * Predicate contract testing whether an entity meets a condition, contravariant in T.
 */
namespace AgentModel;

public interface ISpecification<in T>
{
    bool IsSatisfied(T entity);
}
