using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Welneza.Rpc.ActivityLogging.Interface.Model
{
    [System.Runtime.Serialization.DataContract(Namespace = "urn:Welneza.Rpc.ActivityLogging")]
    public class ExportRecordInfo : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private Guid eventId;
        private string eventCategory;
        private string eventType;
        private string subjectId;
        private DateTime timeStampUtc;
        private string elementId;
        private string processId;
        private string additionId;
        private string dataJson;
        
        [System.Runtime.Serialization.DataMember]
        public Guid EventId
        {
            get
            {
                return this.eventId;
            }
            set
            {
                if (this.eventId == value) return;
                this.eventId = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EventId)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string EventCategory
        {
            get
            {
                return this.eventCategory;
            }
            set
            {
                if (string.Equals(this.eventCategory, value, StringComparison.Ordinal)) return;
                this.eventCategory = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EventCategory)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string EventType
        {
            get
            {
                return this.eventType;
            }
            set
            {
                if (string.Equals(this.eventType, value, StringComparison.Ordinal)) return;
                this.eventType = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(EventType)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string SubjectId
        {
            get
            {
                return this.subjectId;
            }
            set
            {
                if (string.Equals(this.subjectId, value, StringComparison.Ordinal)) return;
                this.subjectId = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(SubjectId)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public DateTime TimestampUtc
        {
            get
            {
                return this.timeStampUtc;
            }
            set
            {
                if (DateTime.Equals(this.timeStampUtc, value)) return;
                this.timeStampUtc = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(TimestampUtc)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string ElementId
        {
            get
            {
                return this.elementId;
            }
            set
            {
                if (string.Equals(this.elementId, value, StringComparison.Ordinal)) return;
                this.elementId = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ElementId)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string ProcessId
        {
            get
            {
                return this.processId;
            }
            set
            {
                if (string.Equals(this.processId, value, StringComparison.Ordinal)) return;
                this.processId = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ProcessId)));
            }
        }

        [System.Runtime.Serialization.DataMember]
        public string AdditionId
        {
            get
            {
                return this.additionId;
            }
            set
            {
                if (string.Equals(this.additionId, value, StringComparison.Ordinal)) return;
                this.additionId = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(AdditionId)));
            }
        }

        [DataMember]
        public string DataJson
        {
            get
            {
                return this.dataJson;
            }
            set
            {
                if (string.Equals(this.dataJson, value, StringComparison.Ordinal)) return;
                this.dataJson = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DataJson)));
            }
        }
        
        [GeneratedCode("PropertyChanged.Fody", "3.4.0.0"), DebuggerNonUserCode]
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
