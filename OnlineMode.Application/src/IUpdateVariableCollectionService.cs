/*
 * Handles three messages: updating the variable collection, removing program variables and adding
 * program root variables.
 */
using OnlineMode.Application.Messages;

namespace OnlineMode.Application;

public interface IUpdateVariableCollectionService
{
   Task Handle(UpdateVariableCollection command);

   Task Handle(RemoveProgramVariables command);

   Task Handle(AddProgramRootVariables command);
}
