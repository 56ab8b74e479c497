/*
 * Turns the configuration editor's add request (AddDeviceRequestCreatedEvent: a found device the
 * user chose in the device adding tab) into an AddNewComponentCommand: the device goes under the
 * first component whose editor is that tab (its plug-in URN is the request's editor URN) as the
 * first target component of kind ConfiguratorDevice that component can take, named after the
 * device: its name, or "<name>_<n>" with the smallest free n (the names the editor matches its
 * staged device by). Null, after telling the error agent, when the open project has no such place.
 * Resolved by the kernel's self-binding (a class, no interface).
 */
using AgentModel;
using AgentModel.Contract;
using ConfigurationEditor.Messages.Events;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

internal sealed class AddRequestedDeviceService(
    IAgent<Exception> errorHandler,
    IRepositoryAgent<Project> projectRepository,
    IRepositoryAgent<DeviceTarget> targetRepository,
    ICheckComponentAddingPossibilityService addingPossibility,
    IReturnAddress returnAddress)
{
    public async Task<AddNewComponentCommand?> CommandOf(AddDeviceRequestCreatedEvent request)
    {
        var project = await projectRepository.Load();
        var target = await targetRepository.Load();
        if (project.IsSome && target.IsSome)
        {
            var snapshot = project.Unwrap().Project;
            var devices = target.Unwrap().Description.Components.Where(c => target.Unwrap().KindOf(c) == ComponentKind.ConfiguratorDevice);
            foreach (var parent in snapshot.Components.Where(c => c.PluginUrn == request.DeviceEditorUrn))
            foreach (var device in devices)
                if (!(await addingPossibility.Check(parent.UniqueId, device.Id)).IsFailed)
                    return new AddNewComponentCommand(
                        returnAddress.CreateHeader(returnAddress.CreateSingleMessageChannel<AddNewComponentResult>(_ => Task.CompletedTask)),
                        Guid.NewGuid(), parent.UniqueId, Guid.Empty, device.Id, NameOf(new Project(snapshot), request.DeviceName));
        }

        await errorHandler.Send(new InvalidOperationException($"The open project has no place for the device {request.DeviceName} of {request.DeviceEditorUrn}."));
        return null;
    }

    private static string NameOf(Project project, string deviceName)
    {
        var number = 1;
        var name = deviceName;
        while (project.IsNameTaken(name))
            name = $"{deviceName}_{number++}";
        return name;
    }
}
