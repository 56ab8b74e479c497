/*
 * Holds a read-only view of a project: its unique id and its lists of programs, function blocks
 * and functions. All properties are get-only and are set in an internal constructor.
 */
using System;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Project;

namespace OnlineMode.Application.Domain;

internal class ProjectSnapshot
{
    public Guid UniqueId { get; }
    public FList<Program> Programs { get; }
    public FList<FunctionBlock> FunctionBlocks { get; }
    public FList<Function> Functions { get; }

    internal ProjectSnapshot(
        Guid uniqueId,
        FList<Program> programs,
        FList<FunctionBlock> functionBlocks,
        FList<Function> functions)
    {
        UniqueId = uniqueId;
        Programs = programs;
        FunctionBlocks = functionBlocks;
        Functions = functions;
    }
}
