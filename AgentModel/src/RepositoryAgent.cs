/*
 * Repository agent built on ManyReadOneWriteAgent that passes its error handler and optional log
 * agent straight to the base. It exposes an Ask whose result is typed as the aggregate.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations;

namespace AgentModel;

/// <summary>
/// Базовый класс для агента репозитория. Предоставляет возможность только читать Aggregate.
/// Для того чтобы Aggregate можно было изменить, есть необходимость использовать наследника <see cref="RepositoryAgent{TAggregate, TAggregateUniqueId }" />
/// </summary>
/// <typeparam name="TAggregate">Тип Aggregate.</typeparam>
/// <typeparam name="TAggregateUniqueId">Тип уникального идентификатора Aggregate.</typeparam>
public abstract class RepositoryAgent<TAggregate, TAggregateUniqueId> : ManyReadOneWriteAgent, IRepositoryAgent<TAggregate>
    where TAggregate : AggregateRoot<TAggregateUniqueId>
{
    protected RepositoryAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
        : base(errorHandler, logAgent)
    {
    }

    /// <summary>
    /// Получить копию Aggregate.
    /// </summary>
    /// <param name="message">Параметры запроса для полученя копии Aggregate.</param>
    /// <returns>Копия Aggregate или <see cref="default"/> если прочитать невозможно.</returns>
    public new Task<TAggregate> Ask(object message)
    {
        // The new modifier hides the base Ask(object); this one forwards to the generic Ask with
        // TAggregate as the result type, so callers need not name it.
        return Ask<TAggregate>(message);
    }
}
