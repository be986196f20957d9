/*
 * Holds the logging options as XML attributes on one element and raises PropertyChanged for each
 * property whose value actually changes. ReadXml assigns every property through its setter, so
 * loading fires notifications only for values that differ from the current ones. Absent attributes
 * reset properties to defaults: false for flags, Information for levels and null for the key.
 * WriteXml writes every attribute except the instrumentation key, which it leaves out when unset.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Welneza.Rpc.Logging;
using Welneza.Rpc.Xml;

namespace Welneza.Rpc.Global.Configuration
{
    [Serializable]
    public sealed class LoggingSettings : BaseXmlSerializableObject, INotifyPropertyChanged
    {
        public const string ElementName = "logging";
        public const string LevelLog4NetAttributeName = "logLevelLog4NET";
        public const string LevelAppInsightAttributeName = "logLevelAppInsight";
        public const string Log4NetAttributeName = "log4Net";
        public const string AppInsightInstrumentationKeyAttributeName = "appInsightInstrumentationKey";
        public const string LogPerformanceAttributeName = "logPerformance";

        private LogLevel _levelLog4Net;
        private LogLevel _levelIn;
        private bool _enableLog4Net;
        /// <summary>
        /// Null means no instrumentation key is configured, and WriteXml then omits the attribute.
        /// </summary>
        private Guid? _appInsightInstrumentationKey;
        private bool _logPerformance;

        public LogLevel LevelLog4Net
        {
            get { return _levelLog4Net; }
            set
            {
                if (_levelLog4Net == value) return;
                _levelLog4Net = value;
                OnPropertyChanged(nameof(LevelLog4Net));
            }
        }

        public LogLevel LevelAppInsight
        {
            get { return _levelIn; }
            set
            {
                if (_levelIn == value) return;
                _levelIn = value;
                OnPropertyChanged(nameof(LevelAppInsight));
            }
        }

        public bool EnableLog4Net
        {
            get { return _enableLog4Net; }
            set
            {
                if (_enableLog4Net == value) return;
                _enableLog4Net = value;
                OnPropertyChanged(nameof(EnableLog4Net));
            }
        }

        public Guid? AppInsightInstrumentationKey
        {
            get { return _appInsightInstrumentationKey; }
            set
            {
                // Equals on the two boxed nullable values compares the Guids and treats two nulls
                // as equal, so clearing an already empty key raises no event.
                if (Equals(AppInsightInstrumentationKey, value)) return;
                _appInsightInstrumentationKey = value;
                OnPropertyChanged(nameof(AppInsightInstrumentationKey));
            }
        }

        public bool LogPerformance
        {
            get { return _logPerformance; }
            set
            {
                if (_logPerformance == value) return;
                _logPerformance = value;
                OnPropertyChanged(nameof(LogPerformance));
            }
        }

        public override void ReadXml(XmlReader reader)
        {
            // XmlConvert.ToBoolean throws FormatException for text other than true, false, 1 or 0;
            // only a missing attribute defaults to false.
            EnableLog4Net = XmlConvert.ToBoolean(reader.GetAttribute(Log4NetAttributeName) ?? "false");
            // A missing or unparsable level falls back to Information. Enum.TryParse is case-sensitive
            // here and also accepts numeric text, even one matching no defined level.
            LevelLog4Net = Enum.TryParse(reader.GetAttribute(LevelLog4NetAttributeName), out LogLevel levelLog4Net) ? levelLog4Net : LogLevel.Information;
            // A missing or malformed key yields null, which clears any key set before.
            AppInsightInstrumentationKey = Guid.TryParse(reader.GetAttribute(AppInsightInstrumentationKeyAttributeName), out Guid appInsightInstrumentationKey) ? appInsightInstrumentationKey : (Guid?)null;
            LevelAppInsight = Enum.TryParse(reader.GetAttribute(LevelAppInsightAttributeName), out LogLevel levelAppInsight) ? levelAppInsight : LogLevel.Information;
            LogPerformance = XmlConvert.ToBoolean(reader.GetAttribute(LogPerformanceAttributeName) ?? "false");
        }

        public override void WriteXml(XmlWriter writer)
        {
            // Levels are written via ToString, which gives the member name for a defined level and
            // the number otherwise; Enum.TryParse in ReadXml parses either form back.
            writer.WriteAttributeString(LevelLog4NetAttributeName, LevelLog4Net.ToString());
            writer.WriteAttributeString(LevelAppInsightAttributeName, LevelAppInsight.ToString());
            writer.WriteAttributeString(Log4NetAttributeName, XmlConvert.ToString(EnableLog4Net));
            if (AppInsightInstrumentationKey.HasValue)
            {
                // The nullable's ToString gives the Guid in its default hyphenated form, which
                // Guid.TryParse in ReadXml accepts.
                writer.WriteAttributeString(AppInsightInstrumentationKeyAttributeName, AppInsightInstrumentationKey.ToString());
            }
            writer.WriteAttributeString(LogPerformanceAttributeName, XmlConvert.ToString(LogPerformance));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter calls this after updating its field, so handlers read the new value.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
