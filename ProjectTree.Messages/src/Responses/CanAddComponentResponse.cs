/*
 * Memberless yes to CanAddComponentQuery and CanLinkProgramsToTaskQuery.
 */
using MessageBus;

namespace ProjectTree.Messages.Responses;

public sealed class CanAddComponentResponse : Message;
