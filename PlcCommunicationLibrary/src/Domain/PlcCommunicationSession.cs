/*
 * Bundles one connection with hot reload, file, symbol and debug services, all built in the
 * constructor with a reference back to this session. The connection starts null and can only be
 * set through an internal init accessor. SessionID and ConnectionPoint read through it and throw
 * WrongSessionException until it is set.
 */
using System;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceDebug;
using PlcCommunicationLibrary.Public.ServiceFiles;
using PlcCommunicationLibrary.Public.ServiceHotReload;
using PlcCommunicationLibrary.Public.ServiceSymbols;

namespace PlcCommunicationLibrary.Domain;

/// <summary>
/// A class that encapsulates the connection to the PLC
/// and the services that communicate with the PLC
/// </summary>
public sealed class PlcCommunicationSession
{
	/// <summary>
	/// Stays null unless it is assigned in an object initializer inside this assembly. Both
	/// identity properties depend on it.
	/// </summary>
	internal IBasePLCCommunicationSession? BasePLCCommunicationSession { get; init; }

	/// <summary>
	/// Object <see cref="IHotReloadService"/> to access the PLC in hot reload mode.
	/// </summary>
	public IHotReloadService HotReload { get; init; }

	/// <summary>
	/// Object <see cref="ISymbolsRoot"/> to access PLC symbols
	/// </summary>
	public ISymbolsRoot SymbolsIO { get; init; }

	/// <summary>
	/// Object <see cref="IFilesService"/> to work with PLC files
	/// </summary>
	public IFilesService PLCfiles { get; init; }

	/// <summary>
	/// Object <see cref="IDebugService"/> to debug PLC 
	/// </summary>
	public IDebugService Debug { get; init; }

	/// <summary>
	/// Current Session ID
	/// </summary>
	public int SessionID => (BasePLCCommunicationSession ?? throw new WrongSessionException()).SessionId;

	/// <summary>
	/// Current connection point
	/// </summary>
	public string ConnectionPoint
	{
		// A missing connection and a null connection point both end in WrongSessionException.
		get => BasePLCCommunicationSession?.ServerConnectionPoint ?? throw new WrongSessionException();
	}

	/// <summary>
	/// Object constructor <see cref="PlcCommunicationSession"/>
	/// </summary>
	/// <exception cref="ServiceCreateException"></exception>
	public PlcCommunicationSession()
	{
		// Each service gets this session object. The constructor runs before any initializer
		// assigns the connection.
		HotReload = new HotReloadService(this) ?? throw new ServiceCreateException("HotReload");
		PLCfiles = new Public.ServiceFiles.FileService(this) ?? throw new ServiceCreateException("FilesSerivce");
		SymbolsIO = new SymbolsService(this) ?? throw new ServiceCreateException("SymbolIO");
		Debug = new DebugService(this) ?? throw new ServiceCreateException("Debug");
	}
}
