/*
 * Kinds of agent that can be injected, one value per named presenter or service.
 */
namespace Application;

public enum InjectingAgentType
{
    CloseMainViewService,
    CustomDocumentDock,
    NewProjectPresenter,
    MainPresenter,
    UnsavedTabsManager,
    ProjectTreePresenter
}
