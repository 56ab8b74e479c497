/*
 * Contract for showing an open-file dialog that yields a string.
 */
using System.Threading.Tasks;

namespace Application;

public interface IShowOpenFileDialogPresenter
{
    Task<string> Show();
}
