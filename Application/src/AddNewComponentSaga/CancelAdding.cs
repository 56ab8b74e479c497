/*
 * Empty message telling the add-component saga that the user cancelled adding.
 */
namespace Application.AddNewComponentSaga;

public sealed class CancelAdding
{
}
