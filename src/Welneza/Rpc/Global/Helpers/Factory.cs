/*
 * Process-wide instance locator. GetInstance first asks the StructureMap container, if one is set.
 * When there is no container or the container returns default, it falls back to a per-type
 * singleton that is created lazily and cached in FactoryInstances. SetSingleton registers a
 * creation function, and this must happen before that type's first cached creation. DisposeItems
 * disposes the cached singletons and empties the cache, so later calls create fresh instances.
 */
using System;
using System.Collections.Concurrent;
using log4net;
using StructureMap;

namespace Welneza.Rpc.Global.Helpers
{
    public static class Factory
    {
        /// <summary>
        /// Cache of created singletons, keyed by requested type. Entries are added only inside
        /// CreationLock.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, object> FactoryInstances = new ConcurrentDictionary<Type, object>();
        /// <summary>
        /// Creation functions registered through SetSingleton. These are used instead of Activator
        /// when present.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<object>> CreationFunctions = new ConcurrentDictionary<Type, Func<object>>();
        private static readonly object CreationLock = new object();
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static IContainer Container { get; set; }
        public static T GetInstance<T>()
        {
            if (Container != null)
            {
                var structureMapInstance = Container.GetInstance<T>();
                // A default result from the container, null for reference types, falls through to
                // the local singleton cache.
                if (!Equals(structureMapInstance, default(T)))
                {
                    return structureMapInstance;
                }
            }

            var type = typeof(T);
            // Double-checked locking: the lock-free read serves cached instances, and the second
            // read inside the lock stops two threads from creating the same type.
            if (!FactoryInstances.TryGetValue(type, out var instance))
            {
                lock (CreationLock)
                {
                    if (!FactoryInstances.TryGetValue(type, out instance))
                    {
                        instance = CreateInstance<T>(type);
                        if (instance == null)
                        {
                            throw new InvalidOperationException("Unable to create instance of type '" + type.FullName + "'");
                        }

                        if (!FactoryInstances.TryAdd(type, instance))
                        {
                            throw new InvalidOperationException("Unable to add instance to dictionary '" + type.FullName + "'");
                        }
                    }
                    else
                    {
                        // Another thread created the instance between the two lookups.
                        return (T)instance;
                    }
                }
            }

            return (T)instance;
        }

        /// <summary>
        /// A registered function takes precedence. Otherwise Activator needs a public parameterless
        /// constructor and throws without one.
        /// </summary>
        private static T CreateInstance<T>(Type type)
        {
            if (CreationFunctions.TryGetValue(type, out var creationFunction))
            {
                return (T)creationFunction();
            }

            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Registration is refused once an instance is cached, and also when a function is already
        /// registered for the type, even if it has never been used.
        /// </summary>
        public static void SetSingleton<T>(Func<T> createInstanceFunc)
        {
            if (createInstanceFunc == null)
            {
                throw new ArgumentNullException("createInstanceFunc");
            }

            if (FactoryInstances.TryGetValue(typeof(T), out _))
            {
                throw new InvalidOperationException("Not allowed to replace singleton for type '" + typeof(T).FullName + "'");
            }

            if (!CreationFunctions.TryAdd(typeof(T), () => createInstanceFunc()))
            {
                throw new InvalidOperationException("Type all-ready registered '" + typeof(T).FullName + "'");
            }
        }

        /// <summary>
        /// With suppressExceptions false, the first Dispose failure is rethrown, which leaves the
        /// remaining items undisposed and the cache uncleared.
        /// </summary>
        public static void DisposeItems(bool suppressExceptions = false)
        {
            foreach (var item in FactoryInstances)
            {
                DisposeInstance(item.Value, suppressExceptions);
            }

            FactoryInstances.Clear();
        }

        private static void DisposeInstance(object instance, bool suppressExceptions)
        {
            if (instance is IDisposable disposableInstance)
            {
                try
                {
                    disposableInstance.Dispose();
                }
                catch (Exception ex)
                {
                    // The failure is logged as a warning whether or not it is then rethrown.
                    if (Log.IsWarnEnabled)
                    {
                        Log.Warn($"Exception during disposal of type '{disposableInstance.GetType()}' (ignored).", ex);
                    }

                    if (!suppressExceptions)
                    {
                        throw;
                    }
                }
            }

            if (Log.IsDebugEnabled)
            {
                // Logged for every instance, including ones that are not IDisposable.
                Log.DebugFormat("Destructed instance for type {0}", instance);
            }
        }
    }
}
