/*
 * Answers a LoadApplicationInfo request by collecting name, version and group rows for the
 * installed parts and passing them to the request's OnLoaded callback. Starting from the
 * application base directory, it runs six reads concurrently. Two ask the build tools under
 * Compiler/bin for their version. The other four read manifest.json files from the base directory
 * (top level only) and from the Plugins, ExtensionPlugins and CoreServices trees (all subfolders).
 * The lists are flattened in Task.WhenAll order into one immutable array.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using Application.BoundaryObjects;
using Application.Messages;
using Application.Properties;
using FunctionalProgramming;
using System.Runtime.InteropServices;
using System.Text.Json;
using Updates;
using static FunctionalProgramming.Prelude;

namespace Application
{
	internal sealed class LoadApplicationInfoService : BaseAgent<LoadApplicationInfo>
	{
		private readonly IFileSystemManager _fileSystemManager;
		private readonly IRunProcess _runProcess;

		public LoadApplicationInfoService(IAgent<Exception> errorHandler, IFileSystemManager fileSystemManager, IRunProcess runProcess) : base(errorHandler)
		{
			_fileSystemManager = fileSystemManager;
			_runProcess = runProcess;
			RegisterHandler<LoadApplicationInfo>(Handle);
		}

		private Task Handle(LoadApplicationInfo command)
		{
			var srt = Some(AppDomain.CurrentDomain.BaseDirectory)
				.Map(baseDirectory => (baseDirectory, fortDirectory : Path.Combine(baseDirectory, "Compiler", "bin"), FList<ApplicationComponentData>.Empty))
				.Map(tuple =>
					Task.WhenAll(
						ReadFortVersion(tuple.fortDirectory),
						ReadCompilerVersion(tuple.fortDirectory),
						ReadManifestComponentsBy(tuple.Item1, SearchOption.TopDirectoryOnly, Resources.ApplicationComponentGroupName_GaltenixIDE),
						ReadManifestComponentsBy(Path.Combine(tuple.Item1, "Plugins"), SearchOption.AllDirectories, Resources.ApplicationComponentGroupName_Plugins),
						ReadManifestComponentsBy(Path.Combine(tuple.Item1, "ExtensionPlugins"), SearchOption.AllDirectories, Resources.ApplicationComponentGroupName_Extensions),
						ReadManifestComponentsBy(Path.Combine(tuple.Item1, "CoreServices"), SearchOption.AllDirectories, Resources.ApplicationComponentGroupName_CoreServices)))
				.Tap(array => command.OnLoaded(
					ImmutableCollectionsMarshal.AsImmutableArray(array.SelectMany(list => list).ToArray())));
			return srt.Ignore();
		}

		/// <summary>
		/// All found manifests are read concurrently. A manifest that deserializes to null throws
		/// InvalidOperationException, which faults this group's task and so the combined
		/// Task.WhenAll.
		/// </summary>
		private Task<FList<ApplicationComponentData>> ReadManifestComponentsBy(string directoryPath, SearchOption searchOption, string groupName) => _fileSystemManager.ScanDirectory(directoryPath, "manifest.json", searchOption)
				.Then(fList => Task.WhenAll(fList.Select(fileName => _fileSystemManager.ReadFile(fileName)
				.Then(content => (JsonSerializer.Deserialize<Manifest>(content) ?? throw new InvalidOperationException()))
				.Then(manifest => new ApplicationComponentData(manifest.ProductName, manifest.ProductVersion, null, groupName)))))
				.Then(datas => datas.ToFList());


		/// <summary>
		/// A missing fort.exe gives an empty list. Otherwise the tool runs with --version and a
		/// limit of 1000, and its stdout becomes the version. A failed run also gives an empty
		/// list, so the tool simply has no row.
		/// </summary>
		private Task<FList<ApplicationComponentData>> ReadFortVersion(string directoryPath) => Some(Path.Combine(directoryPath, "fort.exe"))
			.Where(_fileSystemManager.ExistsFile)
			.Map(fortFileName => _runProcess.RunWithStdOut(fortFileName, "--version", 1000)
			.Map(version => new ApplicationComponentData(Resources.BuildSystemAndPackageManagerDisplayName, version, null, Resources.ApplicationComponentGroupName_BuildComponents)))
			.Match(result => result
				.Match(data => FList.Empty.Add(data), _ => FList<ApplicationComponentData>.Empty),
				() => FList<ApplicationComponentData>.Empty);

		/// <summary>
		/// Works the same way as ReadFortVersion, but for castle.exe, and shows it under the
		/// compiler display name.
		/// </summary>
		private Task<FList<ApplicationComponentData>> ReadCompilerVersion(string directoryPath) => Some(Path.Combine(directoryPath, "castle.exe"))
			.Where(_fileSystemManager.ExistsFile)
			.Map(compilerFileName => _runProcess.RunWithStdOut(compilerFileName, "--version", 1000)
			.Map(version => new ApplicationComponentData(Resources.CompilerDisplayName, version, null, Resources.ApplicationComponentGroupName_BuildComponents)))
			.Match(result => result
				.Match(data => FList.Empty.Add(data), _ => FList<ApplicationComponentData>.Empty),
				() => FList<ApplicationComponentData>.Empty);
	}
}
