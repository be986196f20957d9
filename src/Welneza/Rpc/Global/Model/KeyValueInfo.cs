/*
 * Carries one configuration key and its value as a data contract, with both properties serialized
 * under the contract's namespace. Each setter skips values that match ordinally and otherwise
 * stores the value and raises PropertyChanged through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using PropertyChanged;
using Welneza.Rpc.Global.Infrastructure.Constants;

namespace Welneza.Rpc.Global.Model
{
    /// <summary>
    /// Key/value pair of a system configuration parameter
    /// </summary>
    [DataContract(Namespace = "urn:Welneza.Rpc.SystemConfiguration")]
    [AddINotifyPropertyChangedInterface]
    [SuppressMessage("SonarLint", "S119:Types and namespaces should comply with a naming convention", Justification = ConfigurationPropertyNames.NamingConvention)]
    [SuppressMessage("SonarLint", "S100:Methods and properties should comply with a naming convention", Justification = ConfigurationPropertyNames.NamingConvention)]
    public class KeyValueInfo : INotifyPropertyChanged
    {
        #region Fields

        private string _key;
        private string _value;

        #endregion

        #region Properties

        /// <summary>
        /// Under DataContract only members marked DataMember are serialized, so Key and Value are
        /// the whole serialized shape.
        /// </summary>
        [DataMember]
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                // With an ordinal match, "Timeout" and "timeout" count as different keys, so the
                // change is stored and notified.
                if (string.Equals(_key, value, StringComparison.Ordinal))
                {
                    return;
                }

                _key = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Key)));
            }
        }

        [DataMember]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Keeps handlers out of binary serialization, and the data contract skips the event
        /// because it has no DataMember.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
