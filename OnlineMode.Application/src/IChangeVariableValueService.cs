/*
 * Sets a variable's value, optionally forced or written immediately, or drops a prepared value.
 */
namespace OnlineMode.Application;

public interface IChangeVariableValueService
{
   Task UpdateVariableValueBy(Guid variableId, string newValue, bool isForced, bool isWriteImmediately);

   Task RemovePreparedVariableValueBy(Guid variableId);
}
