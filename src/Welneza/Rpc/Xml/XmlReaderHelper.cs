using System;
using System.Xml;

namespace Welneza.Rpc.Xml
{
    /// <summary>
    /// Walks the child elements of the element the reader is on; Dispose leaves the reader past
    /// that element, as IXmlSerializable.ReadXml must.
    /// </summary>
    public sealed class XmlReaderHelper : IDisposable
    {
        private readonly XmlReader _reader;
        private readonly int _depth;
        private readonly bool _isEmpty;
        private bool _started;
        private bool _finished;
        private string _lastChild;

        public XmlReaderHelper(XmlReader reader)
        {
            _reader = reader;
            _reader.MoveToElement();
            _depth = reader.Depth;
            _isEmpty = reader.IsEmptyElement;
        }

        /// <summary>
        /// Moves to the next child element; false at the end of the parent. A child the caller
        /// left unread is skipped.
        /// </summary>
        public bool MoveToNextChildElement()
        {
            if (_isEmpty || _finished)
            {
                return false;
            }

            if (!_started)
            {
                _started = true;
                _reader.Read();
            }
            else if (_reader.NodeType == XmlNodeType.Element && _reader.Depth == _depth + 1 && CurrentChild() == _lastChild)
            {
                _reader.Skip();
            }

            while (_reader.Depth > _depth && _reader.NodeType != XmlNodeType.Element)
            {
                _reader.Read();
            }

            _finished = _reader.Depth <= _depth;
            _lastChild = _finished ? null : CurrentChild();
            return !_finished;
        }

        /// <summary>
        /// Tells a child from its next sibling: by position where the reader knows it.
        /// </summary>
        private string CurrentChild()
        {
            return _reader is IXmlLineInfo lineInfo && lineInfo.HasLineInfo()
                ? lineInfo.LineNumber + ":" + lineInfo.LinePosition
                : _reader.NamespaceURI + ":" + _reader.LocalName;
        }

        public void Dispose()
        {
            if (_isEmpty)
            {
                _reader.Read();
                return;
            }

            while (MoveToNextChildElement())
            {
            }

            _reader.ReadEndElement();
        }
    }
}
