using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Welneza.Common.Utility.Extensions;
using Welneza.Rpc.Global.Attributes;
using Welneza.Rpc.Global.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Validation;
using Welneza.Rpc.Logging;



namespace Welneza.Rpc.Global.Model {
    public static class ModelItemExtensions {
        /// <summary>
        /// A duplicate keeps its name with a translated suffix appended. A new item gets a
        /// translated "New" followed by the lowercased translated type name. Items without IHasName
        /// are left untouched.
        /// </summary>
        public static void NewItemNameOrDefault<TModel>(this TModel item, bool duplicate) where TModel : ModelItem<TModel> {
            if (item is IHasName name) {
                if (duplicate) {
                    name.Name += " - " + Localization.TranslationManager.Translate("Generic", "Duplicate");
                } else {
                    name.Name = Localization.TranslationManager.Translate("Generic","New") + " " + Localization.TranslationManager.Translate(typeof(TModel).Name, typeof(TModel).Name).ToLower();
                }
            }
        }

        /// <summary>
        /// Makes sure change tracking will be disabled when modifying the provided properties, immediately restoring change tracking after the values have been assigned.
        /// This prevents a hierarchy change tracking entities from appearing to be changed when only the hierarchy was updated.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="destination">The destination.</param>
        /// <param name="expressions">List of lambda expressions of all the properties which should be assigned while disabling change tracking.</param>
        public static void UpdatePropertiesWithoutTracking<TModel>(this TModel destination, params Func<TModel, object>[] expressions)
            where TModel : ModelItem<TModel>, IModelItem {
            // The using block restores the previous tracking state even if an assignment throws.
            using (destination.DeferChangeTracking()) {
                expressions.Each(e => e(destination));
            }
        }

        /// <summary>
        /// Updates the model from source.
        /// </summary>
        /// <typeparam name="TModel">The type of the model.</typeparam>
        /// <param name="destination">The destination.</param>
        /// <param name="source">The source.</param>
        public static void UpdateModelFrom<TModel>(this TModel destination, TModel source)  where TModel : IHasId {
            // A type's own Update takes precedence, and the mapping helper is the fallback for
            // models that are not IUpdatable.
            if (destination is IUpdatable<TModel> updateable) {
                updateable.Update(source);
            } else {
                MappingHelper.Map(source, destination, Types.IncludeLevelType.Basic);
            }
        }

    }

    /// <summary>
    /// Base for change-tracked models. Property setters raise PropertyChanged and, while tracking
    /// is on, move EntityState toward Modified unless the property is marked to be ignored.
    /// </summary>
    public abstract class ModelItem<TModel> : ValidationBase<TModel>, IModelItem, IHasId, IUpdatable<TModel>, INotifyPropertyChanged where TModel : ModelItem<TModel>, IModelItem {
        [ExcludeFromActivityLog]
        public virtual Guid Id {
            get { return _id; }
            set {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Every instance starts with a fresh Guid and in the Added state, so an unsaved item
        /// counts as changed.
        /// </summary>
        private Guid _id = Guid.NewGuid();

        [ExcludeFromActivityLog]
        public Types.EntityStateType EntityState { get; protected set; } = Types.EntityStateType.Added;

        protected bool TrackingChanges { get; private set; } = true;

        /// <summary>
        /// Simply sets the entity state, but only if changes are being tracked.
        /// </summary>
        /// <param name="entityState">State of the entity.</param>
        public virtual void TrySetEntityState(Types.EntityStateType entityState) {
            // Merges with the current state instead of overwriting it, so an Added item can stay
            // Added after later edits.
            if (TrackingChanges)
                EntityState = EntityStateHelper.UpdateWith(EntityState, entityState);
        }

        /// <summary>
        /// Call this after a load or save. It sets the state even when tracking is deferred.
        /// </summary>
        public virtual void ResetEntityState() {
            EntityState = Types.EntityStateType.Unchanged;
        }

        /// <summary>
        /// Whether the item differs from when last loaded / saved.
        /// </summary>
        public virtual bool HasChanges() {
            return EntityState != Types.EntityStateType.Unchanged;
        }


        /// <summary>
        /// Runs once per closed TModel. Property names carrying the ignore attribute go into one
        /// shared set keyed by model type and name, so a name registered here is ignored for this
        /// model type only.
        /// </summary>
        static ModelItem() {
            TypeDescriptor.GetProperties(typeof(TModel), new Attribute[] { new IgnoreModelItemEntityStateAttribute() }).Each(i => {
                var propertyName = (typeof(TModel), (i as PropertyDescriptor)?.Name);
                if (!ModelMetadata.IgnoreEntityStateProperties.Contains(propertyName))
                    ModelMetadata.IgnoreEntityStateProperties.Add(propertyName);
            });
        }

        /// <summary>
        /// Copies every readable and writable property, including non-public ones. A plain clone
        /// therefore also copies Id and EntityState through their protected setters.
        /// </summary>
        public TModel Clone(bool duplicate = false) {
            Type instanceType = GetType();
            var clone = (TModel) Activator.CreateInstance(instanceType);
            // Turning tracking off stops the copying setters from marking the clone as Modified.
            clone.TrackingChanges = false;

            IList<PropertyInfo> props = GetCloneProperties(instanceType);
            foreach (PropertyInfo prop in props) {
                // A duplicate keeps its own new Guid and Added state, so it is saved as a separate
                // entity.
                if (!duplicate || (prop.Name != "Id" && prop.Name != "EntityState")) {
                    // do not clone id or entity state on duplicates
                    if (prop.CanRead && prop.CanWrite) {
                        prop.SetMethod.Invoke(clone, new[] { prop.GetMethod.Invoke(this, null) });
                    }
                }
            }

            // The OnCloning hook runs while tracking is still off, so overrides can fix up the
            // clone without changing its state.
            OnCloning(clone, duplicate);
            clone.TrackingChanges = true;
            return clone;
        }

        public TModel Duplicate() {
            return Clone(duplicate: true);
        }

        protected virtual TModel OnCloning(TModel clone, bool duplicate) {
            return clone;
        }

        private static IList<PropertyInfo> GetCloneProperties(Type type) {
            // Reflection results are cached per runtime type in a plain shared dictionary.
            if (ModelMetadata.CloneProperties.TryGetValue(type, out var list))
                return list;
            else
                return ModelMetadata.CloneProperties[type] = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool UpdateEntityState(string propertyName) {
            return !(ModelMetadata.IgnoreEntityStateProperties.Contains((typeof(TModel), propertyName)));
        }

        /// <summary>
        /// Disables object change tracking while the result of the function is alive then restores it.  Useful for setting model properties while loading data.
        /// Make sure you return the disposable token and not just the function call to ensure object tracking is disabled during the entire time needed.
        /// </summary>
        public Defer DeferChangeTracking() {
            // Tracking stays off until the returned token is disposed.
            return new Defer(this);
        }

        public sealed class Defer : IDisposable {
            private readonly ModelItem<TModel> _owner;
            private readonly bool _wasTrackingChanges;

            public Defer(ModelItem<TModel> owner) {
                _owner = owner;
                // Remembering the prior state lets nested deferrals work: only the outermost
                // Dispose turns tracking back on.
                _wasTrackingChanges = owner.TrackingChanges;
                _owner.TrackingChanges = false;
            }

            public void Dispose() {
                _owner.TrackingChanges = _wasTrackingChanges;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        // The event is raised first, and the entity state updates only if the property is not in
        // the ignore set.
        if (UpdateEntityState(propertyName))
            TrySetEntityState(Types.EntityStateType.Modified);
    }

    /// <summary>
    /// Notifies bindings without touching EntityState. Use it for derived or display-only
    /// properties.
    /// </summary>
    public void RaisePropertyChanged(string name) {
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Maps a single level from source. Whether tracking marks this item Modified depends on
        /// the current deferral.
        /// </summary>
        public virtual void Update(TModel source) {
            MappingHelper.Map(source, (TModel)this, Types.IncludeLevelType.Basic);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreModelItemEntityStateAttribute : Attribute { }

    internal static class ModelMetadata {
        internal static readonly Dictionary<Type, IList<PropertyInfo>> CloneProperties = new Dictionary<Type, IList<PropertyInfo>>();
        internal static HashSet<(Type, string)> IgnoreEntityStateProperties { get; } = new HashSet<(Type, string)>();
    }
}
