/*
 * Provides shared create, save, rename, open, reload and remove handling for configuration
 * components, keyed by Guid and delegated to the IRepository given at construction. A subclass
 * supplies only Create, which builds the aggregate. CreateComponent derives the file name and
 * folder, checks the combined length, calls Create and saves the result at once. Save, Rollback
 * and Open raise their events only after the repository call returns, so a throwing repository
 * raises no event. Lookups by component id go through Find, and lookups by link go through
 * FindByLink, which scans every loaded aggregate.
 */
using System.Collections.Immutable;
using ConfigurationEditor.Application.Contracts;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using UniformResourceName;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// base class for generic configuration element management
/// </summary>
internal abstract class DomainControllerBase : IDomainController
{
  public const int MaxComponentNameLength = 255;
  /// <summary>
  /// Applies to the full path that CreateComponent builds, folder plus file name, not to the name
  /// alone.
  /// </summary>
  public const int MaxPathLength = 260;
  protected readonly IRepository _repository;

  /// <summary>
  /// creates the aggregate of the component
  /// </summary>
  protected abstract IAggregate Create(Guid componentUId, string componentName, string componentPath);

  #region IDomainContoller

  /// <summary>
  /// returns the controller type
  /// </summary>
  public virtual Type ControllerType => GetType();
  /// <summary>
  /// occurr when an error is detected in the component
  /// </summary>
  public event Action<Guid> ComponentErrorDetected;
  /// <summary>
  /// occurr when all errors are fixed in the component
  /// </summary>
  public event Action<Guid> ComponentErrorFixed;
  /// <summary>
  /// occurr when the component is saved
  /// </summary>
  public event Action<Guid> ComponentSaved;
  /// <summary>
  /// occurr when the component is renamed
  /// </summary>
  public event Action<Guid> ComponentRenamed;
  /// <summary>
  /// occurr when the component is loaded
  /// </summary>
  public event Action<Guid> ComponentLoaded;
  #endregion

  protected DomainControllerBase(IRepository repository)
  {
    _repository = repository;
  }

  /// <summary>
  /// create the filename for the component, based on the component name
  /// </summary>
  protected virtual string CreateFileName(string componentName)
  {
    // For example, "Pump" gives "Pump.json"; the name itself is not checked here, and its length
    // only counts through the full path check.
    return componentName + ".json";
  }

  /// <summary>
  /// Notifies that a global validation error has been detected for the specified component.
  /// </summary>
  /// <param name="componentId">The unique identifier of the component for which the validation error was detected.</param>
  public void NofityValidationErrorDetected(Guid componentId)
  {
    ComponentErrorDetected?.Invoke(componentId);
  }
  /// <summary>
  /// Notifies that all global validation errors have been fixed
  /// </summary>
  /// <param name="componentId">The unique identifier of the component for which all validation errors have been fixed.</param>
  public void NotifyAllValidationErrorsFixed(Guid componentId)
  {
    ComponentErrorFixed?.Invoke(componentId);
  }

  /// <summary>
  /// Checks that the path is not null, empty or whitespace and not longer than <see cref="MaxPathLength"/>
  /// </summary>
  public static bool ValidateFilePath(string fullpath)
  {
    // Both conditions must hold: a path of 261 characters, or one made only of spaces, gives
    // false, while exactly 260 characters passes.
    return !string.IsNullOrWhiteSpace(fullpath) && fullpath.Length <= MaxPathLength;
  }
  #region IDomainController methods
  public virtual AddNewDeviceResult AddNewDevice(AddNewDeviceCommand command)
  {
    // The command's CorrelationId becomes the component's Guid, the key later used by Find, Save
    // and Remove. Worked path: componentPath "C:\Work" with name "Pump" gives C:\Work\ +
    // Constants.SaveFolder + \Pump.json. That whole string must be at most 260 characters, or
    // FilePathTooLong is thrown before Create runs and nothing is saved.
    return CreateComponent(command.CorrelationId, command.DeviceName, command.Path);
  }

  /// <summary>
  /// Factory method
  /// </summary>
  /// <param name="componentUId"></param>
  /// <param name="componentName"></param>
  /// <param name="componentPath"></param>
  /// <returns></returns>
  protected virtual AddNewDeviceResult CreateComponent(Guid componentUId, string componentName, string componentPath)
  {
    //the file name is given by the Component type and extension
    string fileName = CreateFileName(componentName);
    //the path is  the combination of the component path and the resource name
    string path = Path.Combine(componentPath, Constants.SaveFolder);
    //check the length of the full path
    if (!ValidateFilePath(Path.Combine(path, fileName)))
      throw new Exception(ExceptionMessages.FilePathTooLong);
    //now create an new component
    var componentAggregate = Create(componentUId, componentName, path);
    //let the repository handle it
    _repository.Save(componentAggregate);
    // The aggregate has been saved before this result is built. FactoryName is set only for a
    // DeviceAggregate and is null for any other aggregate, while DeviceUrn is built from constants
    // alone and so is the same for every component.
    return new AddNewDeviceResult
    {
      CorrelationId = componentUId,
      FileNames = componentAggregate.GetFilePath(),//the path of the created componentAggregate
      FactoryName = componentAggregate is DeviceAggregate device ? device.GetFactoryName() : null, //the factory name is used for tree node header binding
      DeviceUrn = new Urn(Constants.NamespaceIdentifier, Constants.ParameterTreeResourceName),
    };
  }
  /// <summary>
  /// Rename the component
  /// </summary>
  /// <param name="componentId">Unique guid of the entity to rename</param>
  /// <param name="newName">the new name to be used</param>
  /// <param name="isModified">output to check in caller if the filename has changed</param>
  /// <returns>ImmutableArray of strings with the affected paths </returns>
  /// <exception cref="InvalidOperationException"></exception>
  public virtual ImmutableArray<string> Rename(Guid componentId, string newName, out bool isModified)
  {
    // The repository is not changed: the aggregate in memory takes the name, and the next save
    // writes it under its new paths.
    var aggregate = Find(componentId);
    // An unknown id throws before ComponentRenamed is raised, so the event fires only for
    // components that exist.
    if (aggregate == null)
      throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, componentId));
    //only rename the filename and the path (the instance name), do not use any renaming in the domain
    var oldPaths = aggregate.GetFilePath();
    aggregate.SetInstanceName(newName);
    isModified = !oldPaths.SequenceEqual(aggregate.GetFilePath());
    ComponentRenamed?.Invoke(componentId);
    return aggregate.GetFilePath();
  }
  /// <summary>
  /// Removes the specified component based on its UID.
  /// </summary>
  /// <param name="componentId"></param>
  public virtual void Remove(Guid componentId) => _repository.Delete(componentId);
  /// <summary>
  /// save the component to a file based on its unique id
  /// </summary>
  /// <returns>true if component was found and saved otherwise false</returns>
  public virtual bool Save(Guid componentId)
  {
    // An unknown id returns false without calling the repository or raising ComponentSaved; the
    // event follows only a Save call that returned normally.
    var aggregate = Find(componentId);
    if (aggregate == null) return false;
    //the aggregate has its own Filename
    _repository.Save(aggregate);
    ComponentSaved?.Invoke(componentId);
    return true;
  }
  /// <summary>
  /// reload the component from the original file on the disk in case of rollback
  /// </summary>
  public virtual void Rollback(Guid componentId)
  {
    //reload the component from the load functionality 
    _repository.ForceReload(componentId);
    // The id is not checked first, and ComponentLoaded is raised once ForceReload returns.
    ComponentLoaded?.Invoke(componentId);
  }
  /// <summary>
  /// Opens a device configuration from a specified file and loads it into the application.
  /// </summary>
  /// <remarks>Ensure the file specified in the <paramref name="command"/> exists and is accessible</remarks>
  /// <param name="command">The command containing the file path and correlation ID for opening the device configuration.</param>
  public virtual void Open(OpenDeviceFromFileCommand command)
  {
    // The command's CorrelationId is the Guid under which the loaded aggregate is later found,
    // saved or removed.
    var id = command.CorrelationId;
    //when opening a file we need to load the aggregate into the repository
    _repository.Load(id, command.FileNames);
    ComponentLoaded?.Invoke(id);
  }
  /// <summary>
  /// returns the aggregate of the component
  /// </summary>
  public virtual IAggregate Find(Guid componentId) => _repository.Get(componentId);
  /// <summary>
  /// returns the first aggregate with the given link
  /// </summary>
  public virtual IAggregate FindByLink(Guid id) => _repository.GetAll().FirstOrDefault(x => x.Link == id);
  /// <summary>
  /// find the aggregate by the link and remove it
  /// </summary>
  public virtual void RemoveByLink(Guid id)
  {
    // The lookup uses the link, but removal uses the found aggregate's own ComponentUId. If no
    // aggregate has that link, an InvalidOperationException is thrown and nothing is removed. If
    // several share the link, only the first returned by GetAll is removed.
    var guid = (FindByLink(id) ?? throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, id))).ComponentUId;
    Remove(guid);
  }

  /// <summary>
  /// Removes all loaded aggregates from the repository 
  /// </summary>
  public virtual void Reset() => _repository.Reset();
  /// <summary>
  /// returns the query for deleting the tag map entries, currently empty
  /// </summary>
  public virtual string GetTagMapQuery(Guid componentId)
  {
    // The base controller has no tag map entries, so it returns an empty query.
    return string.Empty;
  }

  #endregion
}
