/*
 * Contract for rolling back a component's changes, taking a callback that runs on completion.
 */
using System;
using System.Threading.Tasks;
using UniformResourceName;

namespace Application;

public interface IRollbackComponentChangesService
{
    Task RollbackComponentChanges(
        Guid componentUId,
        Urn pluginUrn,
        Func<Task> onCompleted
    );
}
