/*
 * Compares a model with an earlier instance of the same type, property by property, and returns a
 * ChangeDescription listing each difference for activity logging. It reads the properties marked
 * with IncludeInActivityLogAttribute, or every property when none is marked, and skips those
 * marked ExcludeFromActivityLog. Nested IModelItem values and IModelItem collections are compared
 * recursively under a dotted or bracketed path prefix. The root model is passed down as the
 * parent, so each entry points at the top-level object. Other values are compared as Guid sets, by
 * runtime type, element by element, or with Equals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Welneza.Common.Utility.Extensions;
using Welneza.Rpc.Global.Attributes;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Model;

namespace Welneza.Rpc.Global.Helpers
{
    /// <summary>
    /// Helper members for comparing two models of same type, To create activity log details.
    /// </summary>
    public static class ActivityLogHelper
    {
        /// <summary>
        /// Attribute filter for TypeDescriptor.GetProperties, so that only properties whose
        /// attributes match IncludeInActivityLogAttribute are returned.
        /// </summary>
        private static readonly Attribute[] _AttributeArray = { new IncludeInActivityLogAttribute() };

        /// <summary>
        /// self holds the new values and original the earlier ones. prefix is the path built so
        /// far, and parent is the root model that is attached to every entry.
        /// </summary>
        public static ChangeDescription GetChanges<TModel>(this TModel self, TModel original, string prefix = null, object parent = null)
        {
            var changed = false;
            var changedProperties = new List<ChangedPropertyDescription>();
            var properties = TypeDescriptor.GetProperties(self, _AttributeArray);
            // When no property opts in, every property is compared, so models without the
            // attribute still get full logging.
            if (properties.Count == 0)
            {
                properties = TypeDescriptor.GetProperties(self);
            }

            foreach (PropertyDescriptor propertyDescriptor in properties)
            {
                if ((propertyDescriptor.Attributes.OfType<ExcludeFromActivityLogAttribute>()).Any())
                {
                    continue;
                }

                // The path accumulates through recursion; for example, prefix "Address." and
                // property "Street" give "Address.Street".
                var propertyName = prefix + propertyDescriptor.Name;
                var selfValue = propertyDescriptor.GetValue(self);
                var originalValue = propertyDescriptor.GetValue(original);

                if (selfValue == null && originalValue == null)
                {
                    continue;
                }

                // Guid sequences are compared with ScrambledEquals. A null original always counts
                // as a change and is logged as an empty string, while the values are joined with
                // ", ", for example "a, b".
                var guidEnumerable = selfValue as IEnumerable<Guid>;
                if (guidEnumerable != null)
                {
                    var selfValueList = guidEnumerable.ToList();
                    var originalValueList = ((IEnumerable<Guid>)originalValue)?.ToList();
                    if (originalValueList == null || !selfValueList.ScrambledEquals(originalValueList))
                    {
                        changed = true;
                        var originalValueString = originalValueList != null ? string.Join(", ", originalValueList) : string.Empty;
                        changedProperties.Add(new ChangedPropertyDescription(propertyName, originalValueString, string.Join(", ", selfValueList), parent ?? self));
                    }
                    continue;
                }

                // If the property types are not the same, log it and mark as changed.
                if (selfValue != null && originalValue != null && selfValue.GetType() != originalValue.GetType())
                {
                    changedProperties.Add(new ChangedPropertyDescription(propertyName, originalValue, selfValue, parent ?? self));
                    changed = true;
                    continue;
                }
                
                // A nested model recurses with the prefix "Name.", and its entries are merged into
                // this list only when that sub-comparison reports a change.
                var modelItem = selfValue as IModelItem;
                if (modelItem != null)
                {
                    var originalModelItem = (IModelItem)originalValue;

                    var subChangeDescription = modelItem.GetChanges(originalModelItem, propertyName + ".", parent ?? self);
                    if (subChangeDescription.IsChanged)
                    {
                        changed = true;
                        changedProperties.AddRange(subChangeDescription.ChangedProperties);
                    }

                    continue;
                }

                var selfCollection = selfValue as IEnumerable;

                // Take Sub-models
                if (!(selfValue is string) && selfCollection != null)
                {
                    var selfModelItemCollection = selfCollection as IEnumerable<IModelItem>;
                    if (selfModelItemCollection != null)
                    {
                        var originalModelItemCollection = ((IEnumerable)originalValue)?.OfType<IModelItem>().ToList();
                        foreach (var subModelItem in selfModelItemCollection)
                        {
                            // Sub-items are matched to the original by Id, not by position. Only
                            // items present in self are walked, and an item with no match gets a
                            // null original.
                            var originalSubModelItem = originalModelItemCollection?.FirstOrDefault(o => o.Id == subModelItem.Id);
                            var modelName = (subModelItem as IHasName)?.Name ?? subModelItem.Id.ToString();
                            // For example, a sub-item named "Widget" under "Lines" gives the
                            // prefix "Lines[Widget].". Items without IHasName use their Id
                            // instead.
                            var subPropertyName = $"{propertyName}[{modelName}]";
                            var subChangeDescription = subModelItem.GetChanges(originalSubModelItem, subPropertyName + ".", parent ?? self);
                            if (subChangeDescription.IsChanged)
                            {
                                changed = true;
                                changedProperties.AddRange(subChangeDescription.ChangedProperties);
                            }
                        }

                        continue;
                    }

                    // A new collection with no earlier value is logged once for the whole
                    // collection, with a null original.
                    if (originalValue == null)
                    {
                        CreateDescription(parent ?? self, changedProperties, propertyName, selfValue, null);
                        changed = true;
                        continue;
                    }

                    // Despite its name, originalCollectionEnumerator walks self. The two
                    // enumerators advance in lockstep.
                    var originalCollectionEnumerator = selfCollection.GetEnumerator();
                    var originalValueEnumerator = ((IEnumerable)originalValue).GetEnumerator();

                    bool checkModel = true;
                    do
                    {
                        var originalCollectionMoved = originalCollectionEnumerator.MoveNext();
                        var originalValueMoved = originalValueEnumerator.MoveNext();

                        // When only one enumerator moves, the lengths differ. For example, with
                        // self [1,2,3] and original [1,2], the third step is logged, and the check
                        // below then ends the loop.
                        if (originalCollectionMoved != originalValueMoved)
                        {
                            // Amount of items changed.
                            CreateDescription(parent ?? self, changedProperties, propertyName, selfValue, originalValue);
                            changed = true;
                        }

                        if (!originalCollectionMoved || !originalValueMoved)
                        {
                            checkModel = false;
                        }
                        else
                        {
                            // Reference inequality is checked first, then Equals, and a null on
                            // only one side counts as a change. The loop stops at the first
                            // differing element, so each collection produces at most one entry.
                            if (originalCollectionEnumerator.Current != originalValueEnumerator.Current && (originalCollectionEnumerator.Current == null || originalValueEnumerator.Current == null ||
                                !originalCollectionEnumerator.Current.Equals(originalValueEnumerator.Current)))
                            {
                                CreateDescription(parent ?? self, changedProperties, propertyName, selfValue, originalValue);
                                changed = true;
                                checkModel = false;
                            }
                        }
                    } while (checkModel);
                }
                else if ((selfValue == null && originalValue != null) || !selfValue.Equals(originalValue))
                {
                    // The null check comes first, so Equals is never called on a null self value.
                    // If self is non-null and original is null, Equals returns false and the
                    // change is logged.
                    CreateDescription(parent ?? self, changedProperties, propertyName, selfValue, originalValue);
                    changed = true;
                }
            }

            return new ChangeDescription(changed, changedProperties, null);
        }

        /// <summary>
        /// Values are described by IHasName.Name when they have one, otherwise by ToString. A null
        /// value stays null.
        /// </summary>
        private static void CreateDescription<TModel>(TModel source, IList<ChangedPropertyDescription> changedProperties, string propertyName, object selfValue, object originalValue)
        {
            string selfValueDescription = (selfValue as IHasName)?.Name ?? (selfValue?.ToString());
            string originalValueDescription = (originalValue as IHasName)?.Name ?? (originalValue?.ToString());
            changedProperties.Add(new ChangedPropertyDescription(propertyName, originalValueDescription, selfValueDescription, source));
        }
    }
}
