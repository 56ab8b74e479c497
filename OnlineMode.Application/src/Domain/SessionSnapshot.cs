/*
 * Holds a fixed, point-in-time record of a debugging session: its variables, which variables are
 * polled, forced or carry breakpoints, and the task or component currently being debugged. Every
 * value is set once in the constructor and only exposed through getters, so showing any change
 * means building a new snapshot.
 */
namespace OnlineMode.Application.Domain
{
    using System;
    using FunctionalProgramming;
    using OnlineMode.Application.Domain.Session;

    internal class SessionSnapshot
    {
        internal SessionSnapshot(
            int uniqueId,
            FList<Variable> variables,
            FList<Guid> pollingVariableUIds,
            FList<String> forcedOnDeviceVariableIds,
            FList<Breakpoint> breakpoints,
            Option<DebuggingTask> currentDebuggingTask,
            Option<DebuggingComponent> currentDebuggingComponent)
        {
            this.Variables = variables;
            this.PollingVariableUIds = pollingVariableUIds;
            // The list passed in as forcedOnDeviceVariableIds is exposed under the name
            // ForcedOnDeviceVariableHashes.
            this.ForcedOnDeviceVariableHashes = forcedOnDeviceVariableIds;
            this.Breakpoints = breakpoints;
            this.CurrentDebuggingTask = currentDebuggingTask;
            this.CurrentDebuggingComponent = currentDebuggingComponent;
            this.UniqueId = uniqueId;
        }

        public Int32 UniqueId { get; }
        public FList<Variable> Variables { get; }
        public FList<Guid> PollingVariableUIds { get; }
        public FList<String> ForcedOnDeviceVariableHashes { get; }
        public FList<Breakpoint> Breakpoints { get; }
        public Option<DebuggingTask> CurrentDebuggingTask { get; }
        public Option<DebuggingComponent> CurrentDebuggingComponent { get; }
    }
}
