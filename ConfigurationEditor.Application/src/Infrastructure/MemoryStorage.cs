/*
 * Keeps aggregates in memory by id, in the order they were first saved: the project's device
 * components under their component ids and devices waiting to be added under random ids. One
 * instance is shared by the repository and the device controller. Safe for use from several
 * threads; GetAll returns a snapshot.
 */
using ConfigurationEditor.Application.Contracts;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;

namespace ConfigurationEditor.Application.Infrastructure;

internal class MemoryStorage : IMemoryStorage
{
    private readonly OrderedDictionary<Guid, IAggregate> _aggregates = new();
    private readonly Lock _gate = new();

    public void Save(Guid id, IAggregate aggregate)
    {
        lock (_gate)
            _aggregates[id] = aggregate;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown id.
    /// </summary>
    public IAggregate Load(Guid id)
    {
        lock (_gate)
        {
            return _aggregates.TryGetValue(id, out var aggregate)
                ? aggregate
                : throw new KeyNotFoundException(string.Format(ExceptionMessages.ComponentNotFound, id));
        }
    }

    public IEnumerable<IAggregate> GetAll()
    {
        lock (_gate)
            return _aggregates.Values.ToList();
    }

    /// <summary>
    /// The id this very instance is stored under, or null.
    /// </summary>
    public Guid? FindByAggregate(IAggregate aggregate)
    {
        lock (_gate)
        {
            foreach (var (id, stored) in _aggregates)
            {
                if (ReferenceEquals(stored, aggregate))
                    return id;
            }

            return null;
        }
    }

    public void Delete(Guid id)
    {
        lock (_gate)
            _aggregates.Remove(id);
    }

    public bool Exists(Guid id)
    {
        lock (_gate)
            return _aggregates.ContainsKey(id);
    }

    public void Reset()
    {
        lock (_gate)
            _aggregates.Clear();
    }
}
