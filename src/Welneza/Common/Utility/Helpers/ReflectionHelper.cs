using System;
using System.Linq;
using System.Reflection;

namespace Welneza.Common.Utility.Helpers
{
    public static class ReflectionHelper
    {
        #region Public Methods and Operators

        /// <summary>
        /// Calls the parameterless instance constructor, including non-public ones only when
        /// allowPrivateConstructor is set. Throws ArgumentException when none matches.
        /// </summary>
        public static object CreateDefaultInstance(this Type type, bool allowPrivateConstructor = false)
        {
            var flags = allowPrivateConstructor
                            ? BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                            : BindingFlags.Instance | BindingFlags.Public;
            ConstructorInfo constructor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
            if(constructor == null)
                throw new ArgumentException(string.Format("Type '{0}' doesn't have a default constructor.", type), nameof(type));
            return constructor.Invoke(new object[0]);
        }


        /// <summary>
        /// Gets a specific attribute.
        /// </summary>
        /// <typeparam name="T"> Type of requested attribute. </typeparam>
        /// <param name="memberInfo"> Member to be inspected. </param>
        /// <param name="inherit"> Should base types also be inspected? </param>
        /// <returns> Array of attributes. </returns>
        /// <example>
        /// Use like this:
        /// <code>var attributes = typeof( MyClass ).GetAttributes&lt;ObfuscateAttribute&gt;( true );</code>
        /// </example>
        public static T[] GetAttributes<T>(this MemberInfo memberInfo, bool inherit)
        {
            // Returns an empty array when the member has no matching attribute.
            return memberInfo.GetCustomAttributes(typeof(T), inherit).OfType<T>().ToArray();
        }


        /// <summary>
        /// Gets a specific attribute.
        /// </summary>
        /// <typeparam name="T"> Type of requested attribute. </typeparam>
        /// <param name="memberInfo"> Member to be inspected. </param>
        /// <param name="inherit"> Should base types also be inspected? </param>
        /// <returns> Attribute instance. </returns>
        /// <exception cref="InvalidOperationException">Member contains more than one attribute of requested type.</exception>
        /// <example>
        /// Use like this:
        /// <code>typeof( MyClass ).GetAttribute&lt;ObfuscateAttribute&gt; ( true );</code>
        /// </example>
        public static T GetAttribute<T>(this MemberInfo memberInfo, bool inherit)
        {
            // Returns default(T) when the member has no matching attribute.
            return memberInfo.GetAttributes<T>(inherit).SingleOrDefault();
        }


        /// <summary>
        /// Full type name plus simple assembly name, without version, culture or key, for example
        /// "Ns.Foo, MyLib".
        /// </summary>
        public static string GetShortAssemblyQualifiedName(this Type type)
        {
            return string.Join(", ", type.FullName, type.Assembly.GetName().Name);
        }


        /// <summary>
        /// With typeDependency set, only the assembly defining it and assemblies that directly
        /// reference it are scanned. With includeDelayLoadedTypes, the handler stays subscribed for
        /// the AppDomain's lifetime and runs action on whichever thread loads a later assembly.
        /// </summary>
        public static void ForEachType(Action<Type> action, bool includeDelayLoadedTypes, Type typeDependency = null)
        {
            AssemblyName assemblyDependency = typeDependency != null ? typeDependency.Assembly.GetName() : null;

            foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                ProcessAssembly(assembly, action, assemblyDependency);
            }

            if(includeDelayLoadedTypes)
            {
                AppDomain.CurrentDomain.AssemblyLoad += (s, e) => ProcessAssembly(e.LoadedAssembly, action, assemblyDependency);
            }
        }


        private static void ProcessAssembly(Assembly assembly, Action<Type> action, AssemblyName assemblyDependency)
        {
            // Compared by full name, so a different version of the dependency assembly does not
            // match.
            if(assemblyDependency == null || assembly.GetName().FullName == assemblyDependency.FullName || assembly.GetReferencedAssemblies().Any(a => assemblyDependency.FullName == a.FullName))
            {
                try
                {
                    foreach(Type type in assembly.GetTypes())
                    {
                        action(type);
                    }
                }
                catch(ReflectionTypeLoadException rtle)
                {
                    // GetTypes throws before yielding anything, so no type is passed twice. Types
                    // that failed to load appear as null and are skipped.
                    foreach(Type type in rtle.Types.Where(t => t != null))
                    {
                        action(type);
                    }
                }
            }
        }
        #endregion Methods
    }
}
