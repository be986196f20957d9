// Stand-in for the Mapster package, which has no version usable on net48 here. Only what
// MappingHelper and IgnoreForMappingAttribute call: same-name property copy into settable
// properties, deep (nested objects, collections and dictionaries), ignore attributes, null values copied,
// preserved references within one map, after-mapping hooks, config clones, map-to-new and
// map-to-target functions. No Adapt/ProjectTo extensions: MappingHelper shadows them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Mapster
{
    public interface IRegister
    {
        void Register(TypeAdapterConfig config);
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AdaptIgnoreAttribute : Attribute
    {
    }

    public class TypeAdapterSetter
    {
        internal bool IgnoreNulls { get; private set; }

        internal bool PreserveReferences { get; private set; }

        internal HashSet<Type> IgnoredAttributes { get; private set; } = new HashSet<Type>();

        public TypeAdapterSetter IgnoreNullValues(bool value)
        {
            IgnoreNulls = value;
            return this;
        }

        public TypeAdapterSetter PreserveReference(bool value)
        {
            PreserveReferences = value;
            return this;
        }

        /// <summary>
        /// Members carrying one of these attributes, on either side, are not mapped.
        /// </summary>
        public TypeAdapterSetter IgnoreAttribute(params Type[] attributeTypes)
        {
            IgnoredAttributes.UnionWith(attributeTypes);
            return this;
        }

        internal TypeAdapterSetter Clone()
        {
            var clone = (TypeAdapterSetter)MemberwiseClone();
            clone.IgnoredAttributes = new HashSet<Type>(IgnoredAttributes);
            return clone;
        }
    }

    public class TypeAdapterSetter<TDestination>
    {
        private readonly TypeAdapterConfig _config;

        internal TypeAdapterSetter(TypeAdapterConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Runs after each map into a destination of this type.
        /// </summary>
        public TypeAdapterSetter<TDestination> AfterMapping(Action<TDestination> action)
        {
            _config.AfterMappings.Add(new KeyValuePair<Type, Action<object>>(typeof(TDestination), d => action((TDestination)d)));
            return this;
        }
    }

    public class TypeAdapterConfig
    {
        private readonly ConcurrentDictionary<Tuple<Type, Type>, KeyValuePair<PropertyInfo, PropertyInfo>[]> _members =
            new ConcurrentDictionary<Tuple<Type, Type>, KeyValuePair<PropertyInfo, PropertyInfo>[]>();
        private readonly ConcurrentDictionary<Tuple<Type, Type, bool>, Delegate> _functions = new ConcurrentDictionary<Tuple<Type, Type, bool>, Delegate>();

        public static TypeAdapterConfig GlobalSettings { get; } = new TypeAdapterConfig();

        public TypeAdapterSetter Default { get; private set; } = new TypeAdapterSetter();

        internal List<KeyValuePair<Type, Action<object>>> AfterMappings { get; private set; } = new List<KeyValuePair<Type, Action<object>>>();

        public TypeAdapterSetter<TDestination> ForDestinationType<TDestination>()
        {
            return new TypeAdapterSetter<TDestination>(this);
        }

        /// <summary>
        /// A copy of the rules; later changes to either do not reach the other.
        /// </summary>
        public TypeAdapterConfig Clone()
        {
            return new TypeAdapterConfig { Default = Default.Clone(), AfterMappings = new List<KeyValuePair<Type, Action<object>>>(AfterMappings) };
        }

        public Func<TSource, TDestination> GetMapFunction<TSource, TDestination>()
        {
            return (Func<TSource, TDestination>)_functions.GetOrAdd(Tuple.Create(typeof(TSource), typeof(TDestination), false),
                k => new Func<TSource, TDestination>(s => (TDestination)Map(s, typeof(TSource), typeof(TDestination), null, NewReferences())));
        }

        public Func<TSource, TDestination, TDestination> GetMapToTargetFunction<TSource, TDestination>()
        {
            return (Func<TSource, TDestination, TDestination>)_functions.GetOrAdd(Tuple.Create(typeof(TSource), typeof(TDestination), true),
                k => new Func<TSource, TDestination, TDestination>((s, d) => (TDestination)Map(s, typeof(TSource), typeof(TDestination), d, NewReferences())));
        }

        internal static Dictionary<object, object> NewReferences() => new Dictionary<object, object>(ReferenceComparer.Instance);

        internal object Map(object source, Type sourceType, Type destinationType, object destination, Dictionary<object, object> references)
        {
            if (source == null)
            {
                return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
            }

            sourceType = source.GetType();
            var targetType = Nullable.GetUnderlyingType(destinationType) ?? destinationType;
            if (targetType.IsEnum || sourceType.IsEnum || targetType.IsPrimitive || targetType == typeof(string) || targetType == typeof(decimal))
            {
                return Convert(source, targetType);
            }

            if (targetType.IsValueType || sourceType == typeof(string) || targetType.IsAssignableFrom(sourceType) && !IsMappable(sourceType))
            {
                return source;
            }

            if (Default.PreserveReferences && references.TryGetValue(source, out var mapped) && targetType.IsInstanceOfType(mapped))
            {
                return mapped;
            }

            var result = source is IEnumerable items
                ? MapCollection(items, targetType, destination, references)
                : MapObject(source, sourceType, targetType, destination, references);
            foreach (var afterMapping in AfterMappings.Where(a => a.Key.IsInstanceOfType(result)))
            {
                afterMapping.Value(result);
            }

            return result;
        }

        private static bool IsMappable(Type type) => !type.IsValueType && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) &&
                                                     !typeof(Type).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;

        private static object Convert(object source, Type targetType)
        {
            if (targetType.IsEnum)
            {
                return source is string text ? Enum.Parse(targetType, text, true) : Enum.ToObject(targetType, source);
            }

            if (targetType == typeof(string))
            {
                return source.ToString();
            }

            return System.Convert.ChangeType(source is Enum ? System.Convert.ChangeType(source, Enum.GetUnderlyingType(source.GetType())) : source, targetType);
        }

        private object MapObject(object source, Type sourceType, Type targetType, object destination, Dictionary<object, object> references)
        {
            if (destination == null)
            {
                var concreteType = IsMappable(targetType) ? targetType : targetType.IsAssignableFrom(sourceType) && IsMappable(sourceType) ? sourceType : null;
                destination = Activator.CreateInstance(concreteType ?? throw new InvalidOperationException($"Cannot create {targetType} to map {sourceType} to."));
            }

            references[source] = destination;
            foreach (var member in _members.GetOrAdd(Tuple.Create(sourceType, destination.GetType()), k => FindMembers(k.Item1, k.Item2)))
            {
                var value = member.Key.GetValue(source);
                if (value == null && Default.IgnoreNulls)
                {
                    continue;
                }

                var current = member.Value.CanRead && !(value is IEnumerable) ? member.Value.GetValue(destination) : null;
                member.Value.SetValue(destination, Map(value, member.Key.PropertyType, member.Value.PropertyType, current != null && IsMappable(current.GetType()) ? current : null, references));
            }

            return destination;
        }

        private object MapCollection(IEnumerable items, Type targetType, object destination, Dictionary<object, object> references)
        {
            if (items is IDictionary entries && targetType.IsGenericType && targetType.GetGenericArguments().Length == 2)
            {
                var types = targetType.GetGenericArguments();
                var dictionary = (IDictionary)Activator.CreateInstance(targetType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(types) : targetType);
                foreach (DictionaryEntry entry in entries)
                {
                    dictionary[Map(entry.Key, types[0], types[0], null, references)] = Map(entry.Value, types[1], types[1], null, references);
                }

                return dictionary;
            }

            var elementType = targetType.IsArray ? targetType.GetElementType() : targetType.IsGenericType ? targetType.GetGenericArguments()[0] : typeof(object);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var item in items)
            {
                list.Add(Map(item, item?.GetType() ?? elementType, elementType, null, references));
            }

            if (targetType.IsArray)
            {
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }

            if (targetType.IsAssignableFrom(list.GetType()))
            {
                return list;
            }

            return Activator.CreateInstance(targetType, list);
        }

        /// <summary>
        /// Pairs only public properties of the same name. Mapster itself also maps public fields
        /// and fills a member by flattening (CustomerName from Customer.Name); this stub does
        /// neither.
        /// </summary>
        private KeyValuePair<PropertyInfo, PropertyInfo>[] FindMembers(Type sourceType, Type destinationType)
        {
            var sources = sourceType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && !IsIgnored(p))
                .GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
            return destinationType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.SetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0 && !IsIgnored(p) && sources.ContainsKey(p.Name))
                .Select(p => new KeyValuePair<PropertyInfo, PropertyInfo>(sources[p.Name], p))
                .ToArray();
        }

        private bool IsIgnored(PropertyInfo property)
        {
            return property.GetCustomAttributes(true).Any(a => Default.IgnoredAttributes.Contains(a.GetType()));
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    public class Adapter
    {
        private readonly TypeAdapterConfig _config;

        public Adapter(TypeAdapterConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Maps from the source's own type.
        /// </summary>
        public TDestination Adapt<TDestination>(object source)
        {
            return (TDestination)_config.Map(source, source?.GetType(), typeof(TDestination), null, TypeAdapterConfig.NewReferences());
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>
        /// Maps each item as it is read (an in-memory projection).
        /// </summary>
        public static IQueryable<TDestination> ProjectToType<TDestination>(this IQueryable source, TypeAdapterConfig config)
        {
            var adapter = new Adapter(config);
            // Mapster builds a projection expression that the query provider translates, for
            // instance into SQL. This stub instead reads every row into memory and maps each one
            // by reflection, so the returned query runs as LINQ to Objects.
            return source.Cast<object>().AsEnumerable().Select(s => adapter.Adapt<TDestination>(s)).AsQueryable();
        }
    }
}
