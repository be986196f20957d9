/*
 * Holds one diagnostics flag, wcfDebugMode, that is read from and written to XML attributes and
 * raises PropertyChanged only when its value actually changes. A missing attribute reads as false,
 * and WriteXml emits the attribute only when the flag is true, so the default round-trips as an
 * absent attribute.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Welneza.Rpc.Xml;

namespace Welneza.Rpc.Global.Configuration
{
    [Serializable]
    public sealed class DiagnosticsSettings : BaseXmlSerializableObject, INotifyPropertyChanged
    {
        public const string ElementName = "diagnostics";
        public const string WcfDebugModeAttributeName = "wcfDebugMode";

        private bool _wcfDebugMode;

        public bool WcfDebugMode
        {
            get => _wcfDebugMode;
            set
            {
                if (_wcfDebugMode == value) return;
                _wcfDebugMode = value;
                OnPropertyChanged(nameof(WcfDebugMode));
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            // XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws FormatException on any
            // other text.
            WcfDebugMode = XmlConvert.ToBoolean(reader.GetAttribute(WcfDebugModeAttributeName) ?? "false");
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (WcfDebugMode)
            {
                writer.WriteAttributeString(WcfDebugModeAttributeName, XmlConvert.ToString(WcfDebugMode));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
