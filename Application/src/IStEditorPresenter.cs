/*
 * Contract for setting the text of the St editor presenter.
 */
namespace Application;

public interface IStEditorPresenter
{
    void SetEditorText(string text);
}
