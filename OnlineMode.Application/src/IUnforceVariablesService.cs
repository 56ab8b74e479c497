/*
 * Releases forced values, either for one variable by id or for all of them.
 */
namespace OnlineMode.Application;

public interface IUnforceVariablesService
{
   Task UnforceVariableBy(Guid variableId);

   Task UnforceAll();
}
