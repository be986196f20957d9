/*
 * Plain holders for a change result, saying whether something changed, with an optional custom
 * action type and a list of per-property changes.
 */
using System.Collections.Generic;
using Welneza.Common.Utility.Extensions;

namespace Welneza.Rpc.Global.Model
{
    public class ChangeDescription
    {
        /// <summary>
        /// Defaults to no change: IsChanged false, no action type and an empty list rather than
        /// null.
        /// </summary>
        public ChangeDescription()
        {
            ChangedProperties = new List<ChangedPropertyDescription>();
        }

        /// <summary>
        /// The given list is kept by reference, so later edits to it show here, and a null list
        /// stays null.
        /// </summary>
        public ChangeDescription(bool hasChanges, List<ChangedPropertyDescription> changedProperties, string customActionType = null)
        {
            IsChanged = hasChanges;
            ChangedProperties = changedProperties;
            CustomActionType = customActionType;
        }

        public string CustomActionType { get; }
        public bool IsChanged { get; }
        public List<ChangedPropertyDescription> ChangedProperties { get; }
    }

    public class ChangedPropertyDescription
    {
        public ChangedPropertyDescription(string propertyName, object oldValue, object newValue, object baseObject)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
            BaseObject = baseObject;
        }

        /// <summary>
        /// For custom entries, PropertyName, both values and BaseObject stay null and only
        /// CustomVariables is set.
        /// </summary>
        public ChangedPropertyDescription(IList<string> customVariables)
        {
            CustomVariables = customVariables;
        }

        public object BaseObject { get; }
        public string PropertyName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }

        public IList<string> CustomVariables { get; set; }
    }
}
