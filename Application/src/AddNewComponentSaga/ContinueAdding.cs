/*
 * Message that resumes the add-component saga with the new component id, instance name and device
 * id.
 */
using System;

namespace Application.AddNewComponentSaga;

public sealed class ContinueAdding(Guid newComponentUId, string instanceName, Guid deviceComponentUId)
{
    internal Guid NewComponentUId { get; } = newComponentUId;
    internal string InstanceName { get; } = instanceName;
    internal Guid DeviceComponentUId { get; } = deviceComponentUId;
}
