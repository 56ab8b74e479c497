/*
 * InjectModule.cs imports LibraryManager.Infrastructure.UI.CommandHandlers, but binds nothing from
 * it (the bus commands are handled by the MessageAdapter); this empty type only gives the
 * imported namespace a member.
 */
namespace LibraryManager.Infrastructure.UI.CommandHandlers;

internal static class NamespaceMarker;
