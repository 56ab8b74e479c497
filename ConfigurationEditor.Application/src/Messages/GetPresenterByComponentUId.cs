/*
 * Carries a project component's Guid as an immutable request for that component's presenter.
 */
namespace ConfigurationEditor.Application.Messages;

/// <summary>
/// Сообщение для запроса Presenter по идентификатору компонента
/// </summary>
public sealed class GetPresenterByComponentUId : IPresenterManagerMessage
{
    public Guid ProjectComponentUId { get; }

    public GetPresenterByComponentUId(Guid projectComponentUId)
    {
        ProjectComponentUId = projectComponentUId;
    }
}
