/*
 * Asks ProjectTree to switch the open project into online mode: ProjectTree sends OnlineMode's
 * EnableOnlineModeCommand with the project's id and revision, and OnlineMode's reply goes to the
 * header's channel. The sender (the main window's Online mode on) knows neither id nor revision.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class EnableOnlineModeCommand(ReturnAddressHeader<EnableOnlineModeResult> header)
    : Command<ReturnAddressHeader<EnableOnlineModeResult>>(header);
