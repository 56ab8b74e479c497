/*
 * Asks ProjectTree for the tree of the open project (after create or open, to show it); the reply
 * is a ProjectTreeResponse sent to the header's channel.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.Responses;

namespace ProjectTree.Messages.Query;

public class LoadProjectTreeQuery(ReturnAddressHeader<ProjectTreeResponse> header)
    : Command<ReturnAddressHeader<ProjectTreeResponse>>(header);
