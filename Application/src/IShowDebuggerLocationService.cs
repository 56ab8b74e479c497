/*
 * Contract for showing the debugger's current location.
 */
using System.Threading.Tasks;

namespace Application;

public interface IShowDebuggerLocationService
{
    Task Show();
}
