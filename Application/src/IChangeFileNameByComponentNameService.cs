/*
 * Contract for renaming a component's file after its component name.
 */
using System;
using System.Threading.Tasks;
using UniformResourceName;

namespace Application;

public interface IChangeFileNameByComponentNameService
{
    Task ChangeFileNameByComponentName(Guid componentUId, Urn pluginUrn);
}
