/*
 * Holds one activity log entry as a set of properties: who acted, when, in which section, on which
 * object, and with which action, property and variables. Each setter compares the incoming value
 * with its backing field and returns early on a match, so PropertyChanged is raised only when the
 * stored value changes. Every notification goes through OnPropertyChanged, which passes the
 * property's name to any subscribed handlers.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using PropertyChanged;
using Welneza.Rpc.Global.Infrastructure.Constants;

namespace Welneza.Rpc.Global.Model
{
    [AddINotifyPropertyChangedInterface]
    [SuppressMessage("SonarLint", "S119:Types and namespaces should comply with a naming convention", Justification = ConfigurationPropertyNames.NamingConvention)]
    [SuppressMessage("SonarLint", "S100:Methods and properties should comply with a naming convention", Justification = ConfigurationPropertyNames.NamingConvention)]
    public class ActivityLog : INotifyPropertyChanged
    {
        #region Fields

        private string _username;

        private DateTime _timestampUtc;

        /// <summary>
        /// Backs the Section property, so notifications for it carry the name Section, not the
        /// field's name.
        /// </summary>
        private string _sectionTag;

        private string _objectId;

        private string _objectName;

        private string _action;

        private string _propertyName;

        private string[] _variables;

        #endregion

        #region Properties

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                // Ordinal comparison checks each character exactly, so changing "admin" to "Admin"
                // stores the new value and notifies, while null to null returns without a
                // notification.
                if (string.Equals(_username, value, StringComparison.Ordinal))
                {
                    return;
                }

                _username = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Username)));
            }
        }

        public DateTime TimestampUtc
        {
            get
            {
                return _timestampUtc;
            }
            set
            {
                // DateTime.Equals compares ticks only, so a value with the same ticks but a
                // different Kind counts as unchanged and is not stored.
                if (DateTime.Equals(_timestampUtc, value))
                {
                    return;
                }

                _timestampUtc = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TimestampUtc)));
            }
        }

        public string Section
        {
            get
            {
                return _sectionTag;
            }
            set
            {
                if (string.Equals(_sectionTag, value, StringComparison.Ordinal))
                {
                    return;
                }

                _sectionTag = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Section)));
            }
        }

        public string ObjectId
        {
            get
            {
                return _objectId;
            }
            set
            {
                if (string.Equals(_objectId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _objectId = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectId)));
            }
        }

        public string ObjectName
        {
            get
            {
                return _objectName;
            }
            set
            {
                if (string.Equals(_objectName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _objectName = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectName)));
            }
        }

        public string Action
        {
            get
            {
                return _action;
            }
            set
            {
                if (string.Equals(_action, value, StringComparison.Ordinal))
                {
                    return;
                }

                _action = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Action)));
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                if (string.Equals(_propertyName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _propertyName = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PropertyName)));
            }
        }

        public string[] Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                // For arrays this is reference equality. Assigning a new array with identical
                // contents still replaces the field and notifies, whereas changing elements of the
                // existing array raises nothing. Reading through the getter returns the same
                // _variables field.
                if (Equals(Variables, value))
                {
                    return;
                }

                _variables = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Variables)));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// NonSerialized on the compiler-generated backing field keeps subscribed handlers out of
        /// binary serialization of the entry.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// The null-conditional invoke makes a call with no subscribers do nothing. The setters
        /// call this only after assigning the field, so handlers that read the property see the new
        /// value.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
