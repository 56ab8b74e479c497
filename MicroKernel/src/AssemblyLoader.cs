/*
 * Finds managed DLLs under a folder, decides from raw metadata which ones to load, loads them, and
 * turns each loaded one into container bindings. LoadAssemblies feeds file paths through a channel
 * to a fixed number of ProcessTasksAsync workers. Each worker reads metadata without loading the
 * file, records UI libraries in _uiAssemblies, and loads qualifying roots either by path or into a
 * PluginLoadContext shared per isolation name. Workers only queue binding actions, and the kernel
 * is changed after every worker has finished. The AssemblyResolve handler and each plugin context
 * later read the same _uiAssemblies map, so the version kept during scanning is the one that gets
 * resolved.
 */
using AgentModel.Contract;
using FunctionalProgramming;
using MicroKernel.Properties;
using Ninject;
using Ninject.Extensions.Conventions;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading.Channels;

namespace MicroKernel
{
    public class AssemblyLoader
    {
        /// <summary>
        /// Ways a rule pattern is compared with an assembly's simple name; every comparison in
        /// CheckAssemblyName is ordinal, so case matters.
        /// </summary>
        public enum MatchType
        {
            StartsWith,
            Contains,
            Equals,
            EndsWith
        }

        /// <summary>
        /// Number of channel readers started per scan; fixed at construction and always at least 1.
        /// </summary>
        private readonly int _maxDegreeOfParallelism;
        private readonly SimpleTypeNameProvider _provider = new();
        /// <summary>
        /// Plugin load contexts keyed by the string from the isolated-plugin attribute; every root
        /// with the same value loads into the same context, and contexts persist across scans on
        /// this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, PluginLoadContext> _loadedContexts = new();
        /// <summary>
        /// Maps a simple assembly name to the version and path kept for it; written by the scan
        /// workers and read by the AssemblyResolve handler and by the resolver handed to each
        /// plugin context.
        /// </summary>
        private readonly ConcurrentDictionary<string, (Version version, string path)> _uiAssemblies = new();
        /// <summary>
        /// Extra name rules for UI libraries; a file counts as UI when its path contains uilibs or
        /// its name matches any of these.
        /// </summary>
        private FList<(MatchType matchType, string pattern)> _uiAssemblyRules = FList.Empty;

        /// <summary>
        /// Names matching any of these are never recorded as UI libraries, even inside a uilibs
        /// folder.
        /// </summary>
        private static readonly FList<(MatchType matchType, string pattern)> ContractAssemblyRules =
            FList.CreateRange<(MatchType matchType, string pattern)>(
            [
                (MatchType.EndsWith, ".Messages"),
                (MatchType.Equals, "EditorModule.MessageSystem"),
                (MatchType.Equals, "UniformResourceName"),
                (MatchType.Equals, "Galtenix.Themes"),
                (MatchType.EndsWith, ".Contract"),
                (MatchType.Equals, "MessageBus"),
                (MatchType.Equals, "MicroKernel")
            ]);

        public AssemblyLoader(int maxDegreeOfParallelism = 0)
        {
            // Example: with 0 and 6 processors the worker count is Math.Max(2, 3) = 3; on one
            // processor 1 / 2 = 0, so it becomes 2.
            if (maxDegreeOfParallelism <= 0)
                _maxDegreeOfParallelism = Math.Max(2, Environment.ProcessorCount / 2);
            else
                _maxDegreeOfParallelism = maxDegreeOfParallelism;

            // Subscribes for the whole application domain: a request whose simple name was
            // recorded as a UI library is loaded from its kept path, and null is returned for
            // anything else so resolution goes on as if this handler were absent.
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
            {
                var requested = new AssemblyName(args.Name);

                return _uiAssemblies.TryGetValue(requested.Name!, out var info)
                    ? Assembly.LoadFrom(info.path)
                    : null;
            };
        }

        /// <summary>
        /// Order is irrelevant because CheckAssemblyName only asks whether any rule matches; rules
        /// affect only files scanned afterwards, so call this before the bind methods.
        /// </summary>
        public void RegisterUiAssembly(MatchType matchType, string pattern) =>
            _uiAssemblyRules = _uiAssemblyRules.AddFirst((matchType, pattern));

        /// <summary>
        /// Loads each DLL that declares a top-level concrete class deriving directly from T, then
        /// binds that assembly's T-derived classes.
        /// </summary>
        public void BindPlugins<T>(IKernel kernel, string folderPath, ISyncAgent<LogMessage> logAgent) =>
            LoadAssemblies(kernel, folderPath, logAgent, IsCompositionRoot<T>, BindPluginAssembly<T>);

        /// <summary>
        /// Loads each DLL containing a concrete class marked with an attribute named
        /// CoreServiceAttribute and binds those classes as singletons.
        /// </summary>
        public void BindCoreServices(IKernel kernel, string folderPath, ISyncAgent<LogMessage> logAgent) =>
            LoadAssemblies(kernel, folderPath, logAgent,
                reader => HasCoreServiceAttribute(reader),
                RegisterCoreServicesFromAssembly);

        /// <summary>
        /// Ordinal, case-sensitive check against ContractAssemblyRules; for example Foo.Contract
        /// and MessageBus match, while foo.contract does not.
        /// </summary>
        public static bool IsContractAssembly(string assemblyName) =>
            CheckAssemblyName(assemblyName, ContractAssemblyRules);

        private void LoadAssemblies(IKernel kernel, string folderPath, ISyncAgent<LogMessage> logAgent,
            Func<PEReader, bool> isRoot, Action<Assembly, IKernel> registerAction)
        {
            // Does nothing when the folder does not exist. Workers start before any path is
            // written, so they consume while enumeration runs; TryComplete must follow the
            // enumeration, otherwise ReadAllAsync never ends and Task.WaitAll blocks.
            // Registrations gather through an interlocked update of the shared list and run
            // against the kernel only after all workers finish, on the calling thread; their order
            // is not the file order.
            Prelude.Some()
                .Where(_ => Directory.Exists(folderPath))
                .Tap(_ => Prelude.Some(Channel.CreateUnbounded<string>()).Tap(channel =>
                    Prelude.Some(FList<Action<IKernel>>.Empty).Tap(registrations =>
                        Prelude.Some(Enumerable.Range(0, _maxDegreeOfParallelism)
                                .Select(_ => Task.Run(() => ProcessTasksAsync(
                                    channel.Reader,
                                    isRoot,
                                    registerAction,
                                    action => FListInterlocked.Update(ref registrations, (list, arg) => list.AddFirst(arg), action),
                                    logAgent)))
                                .ToArray())
                            .Tap(_ => Parallel.ForEach(Directory.EnumerateFiles(folderPath, "*.dll", SearchOption.AllDirectories), dll => channel.Writer.TryWrite(dll)))
                            .Tap(_ => channel.Writer.TryComplete())
                            .Tap(Task.WaitAll)
                            .Tap(_ => registrations.ForEach(action => action(kernel))))));
        }

        private async Task ProcessTasksAsync(ChannelReader<string> reader,
            Func<PEReader, bool> isRoot, Action<Assembly, IKernel> registerAction,
            Action<Action<IKernel>> addRegistration, ISyncAgent<LogMessage> logAgent)
        {
            // Defers binding: the kernel call is wrapped in an action and added to the shared list
            // instead of running on this worker.
            Action<Assembly> satelliteAssemblyLoaded = assembly =>
                addRegistration(k => registerAction(assembly, k));

            // The loop ends once the writer is completed and every queued path has been taken;
            // each path goes to exactly one worker.
            await foreach (string dllPath in reader.ReadAllAsync())
            {
                // Files without metadata, such as native DLLs, are skipped. UI tracking runs for
                // every managed file before the root filter, so libraries that are never loaded
                // still become resolvable. A root carrying the isolated-plugin attribute goes into
                // the context for its name, created on first use with a resolver that returns the
                // recorded UI path or null; other roots load by path into the default context.
                var result = Prelude.TryCatch(() => File.OpenRead(dllPath)
                    .Using(stream => new PEReader(stream)
                        .Using(peReader =>
                            Prelude.Some()
                                .Where(_ => peReader.HasMetadata)
                                .Tap(_ => ProcessUiAssembly(dllPath, peReader, logAgent))
                                .Where(_ => isRoot(peReader))
                                .Map(_ => Path.GetFullPath(dllPath))
                                .Tap(fullPath =>
                                    GetIsolatedPluginValue(peReader)
                                        .Match(name =>
                                            Prelude.Some(_loadedContexts.GetOrAdd(name,
                                                    (key, tuple) => new(key, assemblyName => tuple.Item1.GetValueOrDefault(assemblyName).path, tuple.Item2), (_uiAssemblies, logAgent)))
                                                .Tap(context => context.AddAssembly(fullPath))
                                                .Map(context => context.LoadFromAssemblyPath(fullPath))
                                                .Tap(assembly => logAgent.Post(new(Resources.Log_LoadAssemblyToPluginContext, assembly.GetName(), name))),
                                            () => (Option<Assembly>)Assembly.LoadFrom(fullPath))
                                        .Tap(satelliteAssemblyLoaded)))));

                // An exception from opening, reading or loading this file is posted as a LogError,
                // and the loop continues with the next path.
                result.MatchError(ex => logAgent.Post(new LogError(ex)));
            }
        }

        private void ProcessUiAssembly(string dllPath, PEReader peReader, ISyncAgent<LogMessage> logAgent)
        {
            // The name comes from metadata without loading the file, and contract assemblies are
            // excluded before the path and rule checks.
            ReadAssemblyNameFromFile(peReader)
                .Where(name => !IsContractAssembly(name.Name!))
                .Where(name => IsPathContainsUi(dllPath) || IsUiAssembly(name))
                .Tap(assemblyName =>
                {
                    var newVersion = assemblyName.Version!;

                    _uiAssemblies.AddOrUpdate(
                                assemblyName.Name!,
                                (newVersion, dllPath),
                                (name, existing) =>
                                    Prelude.Some()
                                        .Where(_ => existing.version < newVersion)
                                        .IfElse(_ => existing.version.Major == newVersion.Major,
                                            _ => logAgent.Post(new(Resources.Log_DifferentVersionsOfUiAssembly, name, existing.version, newVersion, existing.path, dllPath)),
                                            _ => logAgent.Post(new(Resources.Log_DifferentMajorVersionsOfUiAssembly, name, existing.version, newVersion, existing.path, dllPath)))
                                        .Match(
                                            _ => (version: newVersion, dllPath),
                                            () => existing));
                });
        }

        private bool IsUiAssembly(AssemblyName assemblyName) =>
            CheckAssemblyName(assemblyName.Name!, _uiAssemblyRules);

        /// <summary>
        /// Case-insensitive substring test on the whole path, so any folder or file name containing
        /// uilibs qualifies.
        /// </summary>
        private static bool IsPathContainsUi(string path) =>
            path.Contains("uilibs", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True when any rule matches; an empty rule list gives false, and an undefined MatchType
        /// value throws NotSupportedException.
        /// </summary>
        private static bool CheckAssemblyName(string assemblyName, FList<(MatchType matchType, string pattern)> rules) =>
            rules.Any(tuple =>
                tuple.matchType switch
                {
                    MatchType.StartsWith => assemblyName.StartsWith(tuple.pattern, StringComparison.Ordinal),
                    MatchType.Contains => assemblyName.Contains(tuple.pattern, StringComparison.Ordinal),
                    MatchType.Equals => string.Equals(assemblyName, tuple.pattern, StringComparison.Ordinal),
                    MatchType.EndsWith => assemblyName.EndsWith(tuple.pattern, StringComparison.Ordinal),
                    _ => throw new NotSupportedException()
                }
            );

        /// <summary>
        /// Rebuilds an AssemblyName from the metadata tables: simple name, version, culture left
        /// null when none is defined, and the public key only when one is present.
        /// </summary>
        private static Option<AssemblyName> ReadAssemblyNameFromFile(PEReader peReader) =>
            peReader.GetMetadataReader()
                .AsOption()
                .Bind(reader =>
                    reader.GetAssemblyDefinition()
                        .AsOption()
                        .Map(def => (def, name: reader.GetString(def.Name), def.Version!, culture: def.Culture.IsNil ? null : reader.GetString(def.Culture)))
                        .Map(tuple => (tuple.def, tuple.name, tuple.Item3, tuple.culture, assemblyName: new AssemblyName(tuple.name) { Version = tuple.Item3, CultureName = tuple.culture }))
                        .If(tuple => !tuple.def.PublicKey.IsNil,
                            tuple => reader.GetBlobBytes(tuple.def.PublicKey)
                                .AsOption()
                                .Tap(tuple.assemblyName.SetPublicKey)))
                .Map(tuple => tuple.assemblyName);

        private bool IsCompositionRoot<T>(PEReader peReader)
        {
            var reader = peReader.GetMetadataReader();
            // Compared case-insensitively with the text from GetFullTypeName. For example, with T
            // = Ns.PluginBase, a class Foo : Ns.PluginBase gives Ns.PluginBase and matches. Only
            // the direct base counts, so deriving from an intermediate subclass of T does not make
            // the file a root.
            string target = typeof(T).ToString();

            // A qualifying type is not abstract, not an interface (the interface flag fills
            // ClassSemanticsMask), top level, not generic, and has a base type.
            return reader
                .TypeDefinitions
                .Select(reader.GetTypeDefinition)
                .Any(td =>
                    !td.Attributes.HasFlag(TypeAttributes.Abstract) &&
                    (td.Attributes & TypeAttributes.ClassSemanticsMask) != TypeAttributes.ClassSemanticsMask &&
                    !td.IsNested &&
                    td.GetGenericParameters().Count == 0 &&
                    !td.BaseType.IsNil &&
                    string.Equals(GetFullTypeName(reader, td.BaseType), target, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A base type from another assembly arrives as a TypeReference and one in the same file as
        /// a TypeDefinition; both become namespace dot name. Generic instantiations are
        /// TypeSpecifications decoded with _provider, and any other kind gives a placeholder.
        /// </summary>
        private string GetFullTypeName(MetadataReader reader, EntityHandle handle) =>
            handle.Kind switch
            {
                HandleKind.TypeReference =>
                    reader.GetString(reader.GetTypeReference((TypeReferenceHandle)handle).Namespace) + "." +
                    reader.GetString(reader.GetTypeReference((TypeReferenceHandle)handle).Name),
                HandleKind.TypeDefinition =>
                    reader.GetString(reader.GetTypeDefinition((TypeDefinitionHandle)handle).Namespace) + "." +
                    reader.GetString(reader.GetTypeDefinition((TypeDefinitionHandle)handle).Name),
                HandleKind.TypeSpecification => reader
                    .GetTypeSpecification((TypeSpecificationHandle)handle)
                    .DecodeSignature(_provider, null),
                _ => "<unknown>"
            };

        private static Option<string> GetIsolatedPluginValue(PEReader peReader)
        {
            var reader = peReader.GetMetadataReader();
            var assemblyDef = reader.GetAssemblyDefinition();

            foreach (var cah in assemblyDef.GetCustomAttributes())
            {
                var ca = reader.GetCustomAttribute(cah);
                var ctorHandle = ca.Constructor;
                // Gets the attribute type's simple name from its constructor: a MethodDefinition
                // when the attribute is declared in the same file, a MemberReference when it comes
                // from another assembly.
                var attrTypeName = ctorHandle.Kind switch
                {
                    HandleKind.MethodDefinition => reader.GetString(reader.GetTypeDefinition(reader.GetMethodDefinition((MethodDefinitionHandle)ctorHandle).GetDeclaringType()).Name),
                    HandleKind.MemberReference => reader.GetString(reader.GetTypeReference((TypeReferenceHandle)reader.GetMemberReference((MemberReferenceHandle)ctorHandle).Parent).Name),
                    _ => null
                };

                switch (attrTypeName)
                {
                    // Matched by simple name only, with or without the doubled suffix; the first
                    // matching attribute decides and later ones are not examined.
                    case "IsolatedPluginAttribute" or "IsolatedPluginAttributeAttribute":
                        var valueBytes = reader.GetBlobReader(ca.Value);

                        return DecodeStringConstructorArgument(ref valueBytes);
                }
            }

            return Prelude.None;
        }

        private static Option<string> DecodeStringConstructorArgument(ref BlobReader blobReader)
        {
            // Custom attribute blobs begin with a two-byte prolog, so a blob shorter than that
            // yields None.
            if (blobReader.Length < 2)
                return Prelude.None;

            // Skips the prolog so the next read is the first constructor argument, decoded as a
            // serialized string.
            blobReader.ReadUInt16();

            return blobReader.ReadSerializedString();
        }

        private static bool HasCoreServiceAttribute(PEReader peReader)
        {
            var reader = peReader.GetMetadataReader();

            foreach (var typeHandle in reader.TypeDefinitions)
            {
                var typeDef = reader.GetTypeDefinition(typeHandle);

                // Skips interfaces and abstract types, like the reflection filter in
                // RegisterCoreServicesFromAssembly.
                if ((typeDef.Attributes & TypeAttributes.ClassSemanticsMask) == TypeAttributes.ClassSemanticsMask ||
                    typeDef.Attributes.HasFlag(TypeAttributes.Abstract))
                    continue;

                foreach (var attrHandle in typeDef.GetCustomAttributes())
                {
                    var attr = reader.GetCustomAttribute(attrHandle);
                    var ctorHandle = attr.Constructor;

                    // Only attributes whose constructor is referenced from another assembly count,
                    // so an attribute of this name declared in the scanned file itself is not
                    // found.
                    if (ctorHandle.Kind != HandleKind.MemberReference)
                        continue;

                    var memberRef = reader.GetMemberReference((MemberReferenceHandle)ctorHandle);
                    var parentHandle = memberRef.Parent;

                    if (parentHandle.Kind != HandleKind.TypeReference)
                        continue;

                    var typeRef = reader.GetTypeReference((TypeReferenceHandle)parentHandle);
                    var typeName = reader.GetString(typeRef.Name);

                    // Compared by simple name only, without its namespace.
                    if (typeName == "CoreServiceAttribute")
                        return true;
                }
            }

            return false;
        }

        private static void RegisterCoreServicesFromAssembly(Assembly assembly, IKernel kernel)
        {
            // Repeats the metadata test through reflection, taking only classes that carry
            // CoreServiceAttribute themselves, not through a base class.
            var types = GetLoadableTypes(assembly)
                .Where(t => t is not null && t.IsClass && !t.IsAbstract && !t.IsInterface)
                .Where(t => t.GetCustomAttributes(typeof(CoreServiceAttribute), false).Length > 0)
                .ToList();

            foreach (var type in types)
            {
                kernel.Bind(type).ToSelf().InSingletonScope();

                // Each interface except IDisposable resolves through the class's self-binding, so
                // every interface of one class returns that class's single instance.
                foreach (var @interface in type.GetInterfaces())
                    if (@interface != typeof(IDisposable))
                        kernel.Bind(@interface)
                            .ToMethod(ctx => ctx.Kernel.Get(type))
                            .InSingletonScope();
            }
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.OfType<Type>().ToArray();
            }
        }

        /// <summary>
        /// Binds every class in the assembly that inherits T to each of its base classes as a
        /// singleton; this runs for every loaded root, isolated or not.
        /// </summary>
        private static void BindPluginAssembly<T>(Assembly asm, IKernel kernel) =>
            kernel.Bind(x => x
                .From(asm)
                .SelectAllClasses()
                .InheritedFrom<T>()
                .BindAllBaseClasses()
                .Configure(b => b.InSingletonScope())
            );
    }
}
