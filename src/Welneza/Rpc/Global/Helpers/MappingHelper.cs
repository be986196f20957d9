/*
 * Wraps Mapster in two cloned configurations that differ only in which ignore attributes they
 * honour, and exposes extension methods that send mapping and queryable projection through one of
 * them, chosen by IncludeLevelType. The static constructor sets global defaults, clones both
 * configs, collects concrete IRegister types from loaded assemblies whose name starts with the
 * filter and from their filtered references, and applies each one to both configs. Only then does
 * it build the adapters and subscribe to AssemblyLoad, so assemblies loaded later are registered
 * too. RegisteredTypes is shared between the initial scan and that handler so that each type is
 * applied once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mapster;
using Welneza.Rpc.Global.Attributes;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Logging;
using Welneza.Rpc.Global.Types;
using Welneza.Rpc.Logging;

namespace Welneza.Rpc.Global.Helpers
{
    public static class MappingHelper
    {
        /// <summary>
        /// Records the types already applied, so a type reached again through the AssemblyLoad
        /// handler is skipped. Contains on this bag is a linear LINQ scan.
        /// </summary>
        private static readonly ConcurrentBag<TypeInfo> RegisteredTypes = new ConcurrentBag<TypeInfo>();

        private static readonly TypeAdapterConfig IncludeBasicConfig;

        private static readonly TypeAdapterConfig IncludeFullConfig;

        private static readonly Adapter BasicAdapter;

        private static readonly Adapter FullAdapter;

        /// <summary>
        /// Compared as a prefix of the assembly full name, so any name that merely begins with
        /// these characters also matches.
        /// </summary>
        private const string AssemblyFilter = "Welneza.Rpc";

        static MappingHelper()
        {
            using (var _ = new LogContext())
            {
                // Configure globals
                TypeAdapterConfig.GlobalSettings.Default.IgnoreNullValues(false);
                // Mapster then tracks source instances while mapping, so a shared or cyclic object
                // is mapped to one destination instance instead of recursing.
                TypeAdapterConfig.GlobalSettings.Default.PreserveReference(true);

                // Initialize types after map
                TypeAdapterConfig.GlobalSettings.ForDestinationType<IMappingInitializable>()
                    .AfterMapping(dest => dest.Initialize());

                // Configure basic adapter
                IncludeBasicConfig = TypeAdapterConfig.GlobalSettings.Clone();
                // Clone copies the global defaults and the IMappingInitializable after-mapping
                // hook, which is why they are set above before cloning. The Basic level
                // additionally skips members marked IgnoreForBasicMappingAttribute.
                IncludeBasicConfig.Default.IgnoreAttribute(
                    typeof(AdaptIgnoreAttribute),
                    typeof(IgnoreForMappingAttribute),
                    typeof(IgnoreForBasicMappingAttribute));

                // Configure full adapter
                IncludeFullConfig = TypeAdapterConfig.GlobalSettings.Clone();
                // This omits IgnoreForBasicMappingAttribute, so members carrying only that
                // attribute are mapped at Full level.
                IncludeFullConfig.Default.IgnoreAttribute(
                    typeof(AdaptIgnoreAttribute),
                    typeof(IgnoreForMappingAttribute));

                // Find all matching assemblies
                var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(i => i.FullName.StartsWith(AssemblyFilter, StringComparison.InvariantCulture))
                    .ToList();

                // Holds the names of top-level and referenced assemblies already visited. Names
                // are added in finally blocks, so an assembly that failed once is not retried.
                var loadedAssemblies = new List<string>();
                // A set, because the same type can be reached both as a top-level assembly and as
                // a reference.
                var assemblyTypes = new HashSet<TypeInfo>();
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        if (loadedAssemblies.Contains(assembly.FullName))
                            continue;

                        foreach (var type in GetAssemblyTypes(assembly))
                            assemblyTypes.Add(type);

                        // Only direct references passing the same prefix filter are followed, one
                        // level deep.
                        foreach (var assemblyName in assembly.GetReferencedAssemblies()
                                     .Where(i => i.FullName.StartsWith(AssemblyFilter, StringComparison.InvariantCulture)))
                        {
                            try
                            {
                                if (loadedAssemblies.Contains(assemblyName.FullName))
                                    continue;

                                // The AssemblyLoad handler is not subscribed yet, so assemblies
                                // loaded here are handled only by this loop.
                                foreach (var type in GetAssemblyTypes(Assembly.Load(assemblyName)))
                                    assemblyTypes.Add(type);
                            }
                            catch (Exception e)
                            {
                                // A failing reference is logged, and the loop moves on to the next
                                // one.
                                Log.Exception(LogLevel.Error, e);
                            }
                            finally
                            {
                                loadedAssemblies.Add(assemblyName.FullName);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogLevel.Error, e);
                    }
                    finally
                    {
                        loadedAssemblies.Add(assembly.FullName);
                    }
                }

                // RegisterTypes rethrows, so a failing registration escapes the static
                // constructor, and every later use of MappingHelper then fails with a
                // TypeInitializationException.
                RegisterTypes(assemblyTypes);

                // Set up adapters
                BasicAdapter = new Adapter(IncludeBasicConfig);
                // The adapters are used only by the MapTo overloads. Map, MapAsync and
                // ProjectMappingTo use the configs directly.
                FullAdapter = new Adapter(IncludeFullConfig);

                // Register an event on anytime a new assembly is loaded
                AppDomain.CurrentDomain.AssemblyLoad += (sender, args) =>
                {
                    // Errors are logged at Warning and swallowed here, so a failing registration
                    // in a later assembly does not propagate to the code that loaded it.
                    try
                    {
                        if (args.LoadedAssembly.FullName.StartsWith(AssemblyFilter, StringComparison.InvariantCulture))
                        {
                            RegisterTypes(GetAssemblyTypes(args.LoadedAssembly));
                            Log.Trace(LogLevel.Verbose, "All types loaded for assembly", new LogProps("assembly", args.LoadedAssembly.FullName));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogLevel.Warning, "Exception while loading mappings", e, new LogProps("assembly", args.LoadedAssembly.FullName));
                    }
                };

                foreach (var type in assemblyTypes)
                {
                    // Lists only the types found by the initial scan. Types registered later
                    // through the handler are logged at Verbose above.
                    Log.Trace(LogLevel.Information, "Loaded type " + type.Name + " from assembly " + type.Assembly.FullName);
                }
            }
        }

        /// <summary>
        /// Returns the concrete types implementing Mapster's IRegister. Interfaces count as
        /// abstract and are excluded. GetTypes runs immediately, but the Where and Select are
        /// deferred until the caller enumerates them.
        /// </summary>
        private static IEnumerable<TypeInfo> GetAssemblyTypes(Assembly assembly)
        {
            var interfaceType = typeof(IRegister).GetTypeInfo();

            try
            {
                return assembly.GetTypes()
                    .Where(i => !i.IsAbstract && interfaceType.IsAssignableFrom(i))
                    .Select(i => i.GetTypeInfo());
            }
            catch (ReflectionTypeLoadException e) // Ignore reflection type load exceptions
            {
                foreach (var reflectionException in e.LoaderExceptions)
                {
                    Log.Exception(LogLevel.Warning, reflectionException);
                }

                // When some types fail to load, the Types array holds null in their slots, so
                // nulls are filtered out and the loadable types are still returned.
                return e.Types
                    .Where(i => i != null && !i.IsAbstract && interfaceType.IsAssignableFrom(i))
                    .Select(i => i.GetTypeInfo());
            }
        }

        /// <summary>
        /// For each unseen type, records it, creates an instance and applies its registrations to
        /// both configs. The type is marked before instantiation, so one that fails stays marked
        /// and is not retried. The exception is logged and rethrown, which stops the remaining
        /// types in the sequence.
        /// </summary>
        private static void RegisterTypes(IEnumerable<TypeInfo> types)
        {
            foreach (var type in types)
            {
                try
                {
                    if (RegisteredTypes.Contains(type))
                        continue;

                    RegisteredTypes.Add(type);

                    Log.Trace(LogLevel.Verbose, "Apply mapping for " + type.Name);

                    // Requires a public parameterless constructor. Without one, Activator throws,
                    // and the exception is logged and rethrown below.
                    var register = (IRegister)Activator.CreateInstance(type);
                    register.Register(IncludeBasicConfig);
                    register.Register(IncludeFullConfig);

                    (register as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Log.Exception(LogLevel.Error, e, new LogProps("type", type.AssemblyQualifiedName));
                    throw;
                }
            }
        }

        #region Obsolete methods

        /// <summary>
        /// Obsolete without the error flag only raises a compile warning, so calls to these methods
        /// still compile and then throw at run time.
        /// </summary>
        [Obsolete("Use method Map")] public static TDestination Adapt<TDestination>(this object source)
        {
            throw new InvalidOperationException("Use method Map");
        }

        [Obsolete("Use method Map")]
        public static TDestination Adapt<TSource, TDestination>(this TSource src)
        {
            throw new InvalidOperationException("Use method Map");
        }

        [Obsolete("Use method Map")]
        public static TDestination Adapt<TSource, TDestination>(this TSource src, TDestination dest)
        {
            throw new InvalidOperationException("Use method Map");
        }

        [Obsolete("Use method ProjectMappingTo")]
        public static IQueryable<TDestination> ProjectTo<TDestination>(this IQueryable src)
        {
            throw new InvalidOperationException("Use method ProjectMappingTo");
        }

        #endregion Obsolete methods

        #region Mapping

        /// <summary>
        /// A null source yields null. The adapter maps from the runtime type of src, since the
        /// static type here is only object.
        /// </summary>
        public static TDestination MapTo<TDestination>(this object src,
            IncludeLevelType includeLevel = IncludeLevelType.Basic) where TDestination : class, new()
        {
            if (src == null)
                return null;

            switch (includeLevel)
            {
                case IncludeLevelType.Basic:
                    return BasicAdapter.Adapt<TDestination>(src);

                case IncludeLevelType.Full:
                    return FullAdapter.Adapt<TDestination>(src);

                default:
                    // Any enum value other than Basic or Full, for example an integer cast to
                    // IncludeLevelType, ends here.
                    throw new ArgumentOutOfRangeException(nameof(includeLevel), includeLevel, null);
            }
        }

        /// <summary>
        /// The whole sequence is adapted as one value into IList&lt;TDestination&gt; through the
        /// chosen adapter. A null sequence yields null.
        /// </summary>
        public static IList<TDestination> MapTo<TDestination>(this IEnumerable<object> src, IncludeLevelType includeLevel = IncludeLevelType.Basic) where TDestination : class, new()
        {
            if (src == null)
                return null;

            switch (includeLevel)
            {
                case IncludeLevelType.Basic:
                    return BasicAdapter.Adapt<IList<TDestination>>(src);

                case IncludeLevelType.Full:
                    return FullAdapter.Adapt<IList<TDestination>>(src);

                default:
                    throw new ArgumentOutOfRangeException(nameof(includeLevel), includeLevel, null);
            }
        }

        /// <summary>
        /// Delegates to the generic Map with the collection types as the type pair, so one compiled
        /// function maps the whole list. A null source returns null.
        /// </summary>
        public static IList<TDestination> Map<TSource, TDestination>(this IEnumerable<TSource> src,
            IncludeLevelType includeLevel = IncludeLevelType.Basic) => Map<IEnumerable<TSource>, IList<TDestination>>(src, includeLevel);

        public static TDestination Map<TSource, TDestination>(this TSource src,
            IncludeLevelType includeLevel = IncludeLevelType.Basic)
        {
            // For value types this also short-circuits on the default value. For example, Map<int,
            // long>(0) returns 0 and Map<int, string>(0) returns null without running any mapping.
            if (Equals(src, default(TSource)))
                return default(TDestination);

            switch (includeLevel)
            {
                case IncludeLevelType.Basic:
                    // The function is built for the static pair TSource to TDestination, so a
                    // derived instance passed as TSource is mapped as TSource.
                    return IncludeBasicConfig.GetMapFunction<TSource, TDestination>()(src);

                case IncludeLevelType.Full:
                    return IncludeFullConfig.GetMapFunction<TSource, TDestination>()(src);

                default:
                    throw new ArgumentOutOfRangeException(nameof(includeLevel), includeLevel, null);
            }
        }

        public static TDestination Map<TSource, TDestination>(this TSource src, TDestination dest,
            IncludeLevelType includeLevel = IncludeLevelType.Basic)
        {
            // When src is default, dest is left untouched and default(TDestination) is returned
            // instead of dest.
            if (Equals(src, default(TSource)))
                return default(TDestination);

            switch (includeLevel)
            {
                case IncludeLevelType.Basic:
                    // Writes into the existing dest instance and returns it, rather than creating
                    // a new destination.
                    return IncludeBasicConfig.GetMapToTargetFunction<TSource, TDestination>()(src, dest);

                case IncludeLevelType.Full:
                    return IncludeFullConfig.GetMapToTargetFunction<TSource, TDestination>()(src, dest);

                default:
                    throw new ArgumentOutOfRangeException(nameof(includeLevel), includeLevel, null);
            }
        }

        /// <summary>
        /// Without this overload and the next, a Task&lt;List&lt;T&gt;&gt; or
        /// Task&lt;IList&lt;T&gt;&gt; would not bind to a list result, because Task is not
        /// covariant. Each delegates to the general MapAsync with the collection type pair.
        /// </summary>
        public static Task<IList<TDestination>> MapAsync<TSource, TDestination>(this Task<List<TSource>> task,
            IncludeLevelType includeLevel = IncludeLevelType.Basic) => MapAsync<List<TSource>, IList<TDestination>>(task, includeLevel);

        public static Task<IList<TDestination>> MapAsync<TSource, TDestination>(this Task<IList<TSource>> task,
            IncludeLevelType includeLevel = IncludeLevelType.Basic) => MapAsync<IList<TSource>, IList<TDestination>>(task, includeLevel);

        /// <summary>
        /// ConfigureAwait(false) lets the mapping run on whatever thread completes the task. A
        /// faulted task rethrows before any mapping happens.
        /// </summary>
        public static async Task<TDestination> MapAsync<TSource, TDestination>(this Task<TSource> task,
            IncludeLevelType includeLevel = IncludeLevelType.Basic) => Map<TSource, TDestination>(await task.ConfigureAwait(false), includeLevel);

        #endregion Mapping

        #region Mapping to queryable

        /// <summary>
        /// ProjectToType builds a projection expression from the chosen config for the query
        /// provider to translate, so members ignored at that level are absent from the query. There
        /// is no null check on src here.
        /// </summary>
        public static IQueryable<TDestination> ProjectMappingTo<TDestination>(this IQueryable src,
            IncludeLevelType includeLevelType = IncludeLevelType.Basic)
        {
            switch (includeLevelType)
            {
                case IncludeLevelType.Basic:
                    return src.ProjectToType<TDestination>(IncludeBasicConfig);

                case IncludeLevelType.Full:
                    return src.ProjectToType<TDestination>(IncludeFullConfig);

                default:
                    throw new ArgumentOutOfRangeException(nameof(includeLevelType), includeLevelType, null);
            }
        }

        #endregion Mapping to queryable
    }
}
