using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using log4net;
using Welneza.Rpc.Xml;

namespace Welneza.Evbelio.Protocol.Protocol
{
    /// <summary>
    /// Helper class for dealing with Evbelio commands, converting XML to and from objects.
    /// Used for creating XML commands for sending, and reading results from responses.
    /// </summary>
    public static class EvbelioCommandHelper
    {
        /// <summary>
        /// This attribute is added to the root element by CreateCommand and GetXmlFromData, and is
        /// read back by GetNamespace.
        /// </summary>
        private const string NamespaceAttribute = "evbelio-ns";
        /// <summary>
        /// When this attribute is true on the command element, WriteCommandToStream deflates the
        /// output.
        /// </summary>
        private const string CompressionAttribute = "evbelio-compressed";
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Get string for attribute, or default value if not found or empty.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetStringFromNode(XmlNode xmlNode, string attributeName, string defaultValue = null)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException(nameof(xmlNode));
            }

            var xmlAttributeCollection = xmlNode.Attributes;
            if (xmlAttributeCollection == null)
            {
                // If the node has no attribute collection (for example, a text node), the result
                // is null regardless of defaultValue.
                return null;
            }

            var xmlAttribute = xmlAttributeCollection[attributeName];
            // An empty attribute value is returned as "", not as defaultValue. Callers that must
            // treat empty as missing check for that themselves.
            return xmlAttribute == null ? defaultValue : xmlAttribute.Value;
        }

        /// <summary>
        /// Get a child element from a parent, based upon element name. Only returns an element if a single element matches, otherwise returns null.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static XmlNode GetChildElementFromNode(XmlNode xmlNode, string elementName)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException(nameof(xmlNode));
            }

            // Null when none or two or more children share the name.
            var matches = xmlNode.ChildNodes.Cast<XmlNode>().Where(n => n.Name == elementName).Take(2).ToList();
            return matches.Count == 1 ? matches[0] : null;
        }

        /// <summary>
        /// Get a child element from a parent, based upon element name. Only returns an element if one or more elements match, otherwise returns an empty enumeration. 
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public static IEnumerable<XmlNode> GetChildElementsFromNode(XmlNode xmlNode, string elementName)
        {
            if (xmlNode == null)
            {
                throw new ArgumentNullException(nameof(xmlNode));
            }

            // Only direct children are matched, by qualified name including any prefix.
            foreach (XmlNode node in xmlNode.ChildNodes)
            {
                if (node.Name == elementName)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Get a byte from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static byte GetByteFromNode(XmlNode xmlNode, string attributeName, byte defaultValue)
        {
            return GetByteFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a byte from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static byte? GetByteFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // XmlConvert uses invariant XML Schema lexical forms, so culture never affects
                // parsing. Out-of-range values such as "256" throw, and the catch turns that into
                // null.
                return XmlConvert.ToByte(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a byte array from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static byte[] GetByteArrayFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // Malformed Base64 throws FormatException and yields null. An empty attribute
                // decodes to an empty array, not null.
                return Convert.FromBase64String(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a word from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static ushort GetWordFromNode(XmlNode xmlNode, string attributeName,
            ushort defaultValue)
        {
            return GetWordFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a portal address from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static EvbelioAddress GetPortalAddressFromNode(XmlNode xmlNode, string attributeName)
        {
            var val = GetWordFromNode(xmlNode, attributeName);
            // A missing or unparsable attribute maps to DontRoute rather than null, so callers
            // cannot tell absent from unreadable.
            return val.HasValue ? new EvbelioAddress(val.Value) : EvbelioAddress.DontRoute;
        }

        /// <summary>
        /// Get a word from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static ushort? GetWordFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                return XmlConvert.ToUInt16(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a float from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static float GetFloatFromNode(XmlNode xmlNode, string attributeName, uint defaultValue)
        {    
            // The value is read as a decimal and then narrowed, so precision beyond float is lost.
            // The defaultValue is a uint, which is widened to float.
            return (float?) GetDecimalFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a dword from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static uint GetDWordFromNode(XmlNode xmlNode, string attributeName,
            uint defaultValue)
        {
            return GetDWordFromNode(xmlNode, attributeName) ?? defaultValue;
        }
        
        /// <summary>
        /// Get a decimal from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static decimal? GetDecimalFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                return XmlConvert.ToDecimal(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a dword from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static uint? GetDWordFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                return XmlConvert.ToUInt32(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get an integer from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int GetIntegerFromNode(XmlNode xmlNode, string attributeName, int defaultValue)
        {
            return GetIntegerFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get an integer from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static int? GetIntegerFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            // Unlike the byte, word, and dword readers, an empty string is caught here before
            // parsing. The outcome is null either way.
            if (string.IsNullOrEmpty(nodeStr))
            {
                return null;
            }

            try
            {
                return XmlConvert.ToInt32(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a long from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static long GetLongFromNode(XmlNode xmlNode, string attributeName, long defaultValue)
        {
            return GetLongFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a long from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static long? GetLongFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (string.IsNullOrEmpty(nodeStr))
            {
                return null;
            }

            try
            {
                return XmlConvert.ToInt64(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get an enumerated value from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static T? GetEnumFromNode<T>(XmlNode xmlNode, string attributeName)
            where T : struct
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            // An empty or missing value gives null without calling XmlToEnum. For other values the
            // result is whatever XmlToEnum returns when given default(T) as the fallback.
            return string.IsNullOrEmpty(nodeStr) ? (T?) null : XmlSerializerHelper.XmlToEnum(nodeStr, new T());
        }

        /// <summary>
        /// Get an enumerated value from an attribute, or a default value if not found or things didn't work.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetEnumFromNode<T>(XmlNode xmlNode, string attributeName, T defaultValue)
            where T : struct
        {
            // The raw attribute string is passed through as-is, including null, and the handling
            // of missing or unknown values is left to XmlToEnum.
            return XmlSerializerHelper.XmlToEnum(GetStringFromNode(xmlNode, attributeName), defaultValue);
        }

        /// <summary>
        /// Get a boolean from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool GetBooleanFromNode(XmlNode xmlNode, string attributeName, bool defaultValue)
        {
            return GetBooleanFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a boolean from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static bool? GetBooleanFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // XML boolean accepts only "true", "false", "1" and "0", case-sensitive. "True"
                // yields null.
                return XmlConvert.ToBoolean(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a double from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double GetDoubleFromNode(XmlNode xmlNode, string attributeName, double defaultValue)
        {
            return GetDoubleFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a double from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static double? GetDoubleFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                return XmlConvert.ToDouble(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a timespan from an attribute, or null if not found or unable to determine value.
        /// Note: Timespan is interpreted as ISO durations, not as .NET timespans.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static TimeSpan? GetTimeSpanFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // This first tries an ISO 8601 duration such as "PT1M30S". If that fails, it falls
                // back to a plain number of seconds, so "90" and "PT1M30S" both give 90 seconds.
                return XmlConvert.ToTimeSpan(nodeStr);
            }
            catch
            {
                var timeSpan = GetDoubleFromNode(xmlNode, attributeName);
                if (timeSpan.HasValue)
                {
                    // TimeSpan.FromSeconds throws OverflowException for huge values or NaN. That
                    // exception occurs inside the catch block and is not caught here.
                    return TimeSpan.FromSeconds(timeSpan.Value);
                }

                return null;
            }
        }

        /// <summary>
        /// Get a timespan from an attribute, or default value if not found or cannot be interpreted.
        /// Note: Timespan is interpreted as ISO durations, not as .NET timespans.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static TimeSpan GetTimeSpanFromNode(XmlNode xmlNode, string attributeName, TimeSpan defaultValue)
        {
            return GetTimeSpanFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a timestamp from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static DateTime? GetDateTimeFromNode(XmlNode xmlNode, string attributeName,
            XmlDateTimeSerializationMode mode = XmlDateTimeSerializationMode.RoundtripKind)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // RoundtripKind keeps the offset or Z marker as the DateTime kind. Other modes
                // convert to local or UTC time.
                return XmlConvert.ToDateTime(nodeStr, mode);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a timestamp from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromNode(XmlNode xmlNode, string attributeName,
            DateTime defaultValue, XmlDateTimeSerializationMode mode = XmlDateTimeSerializationMode.RoundtripKind)
        {
            return GetDateTimeFromNode(xmlNode, attributeName, mode) ?? defaultValue;
        }

        /// <summary>
        /// Get a timestamp with timezone from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static DateTimeOffset? GetDateTimeOffsetFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                // A value without an offset is read as local time, according to XmlConvert.
                return XmlConvert.ToDateTimeOffset(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a timestamp with timezone from an attribute, or default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static DateTimeOffset GetDateTimeOffsetFromNode(XmlNode xmlNode, string attributeName,
            DateTimeOffset defaultValue)
        {
            return GetDateTimeOffsetFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get an IP address from an attribute, or null if not found or unable to determine value.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static IPAddress GetIpAddressFromNode(XmlNode xmlNode, string attributeName)
        {
            string nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (string.IsNullOrEmpty(nodeStr))
            {
                return null;
            }

            try
            {
                return IPAddress.Parse(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get an IP address from an attribute, or a default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static IPAddress GetIpAddressFromNode(XmlNode xmlNode, string attributeName,
            IPAddress defaultValue)
        {
            return GetIpAddressFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a binary field value from an attribute, or a default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static byte[] GetBinaryFromNode(XmlNode xmlNode, string attributeName,
            byte[] defaultValue)
        {
            return GetBinaryFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a binary field value from an attribute, or null if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static byte[] GetBinaryFromNode(XmlNode xmlNode, string attributeName)
        {
            var nodeStr = GetStringFromNode(xmlNode, attributeName);
            if (nodeStr == null)
            {
                return null;
            }

            try
            {
                return Convert.FromBase64String(nodeStr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Get a GUID from an attribute, or a default value if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static Guid GetGuidFromNode(XmlNode xmlNode, string attributeName, Guid defaultValue)
        {
            return GetGuidFromNode(xmlNode, attributeName) ?? defaultValue;
        }

        /// <summary>
        /// Get a GUID from an attribute, or null if not found or cannot be interpreted.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public static Guid? GetGuidFromNode(XmlNode xmlNode, string attributeName)
        {
            // Guid.TryParse never throws and returns false for null, so a missing attribute gives
            // null through the TryParse path.
            string nodeStr = GetStringFromNode(xmlNode, attributeName);

            try
            {
                if (Guid.TryParse(nodeStr, out var result))
                {
                    return result;
                }
                return null;

            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Read XML document from stream. If namespace is set, the XML element will have a namespace attribute added set to the namespace.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="ns"></param>
        /// <returns></returns>
        public static XmlElement GetXmlFromData(Stream stream, string ns)
        {
            try
            {
                var xmlAsString = new XmlDocument();
                // The stream is read as UTF-8, but an encoding declaration or BOM in the document
                // can override this. The reader is not disposed, so the stream stays open for the
                // caller.
                xmlAsString.Load(new StreamReader(stream, Encoding.UTF8));

                XmlElement xmlElement = xmlAsString.DocumentElement;
                if (ns != null)
                {
                    // The namespace is stored as a plain attribute on the root. It replaces any
                    // existing evbelio-ns attribute, so an incoming value with the same name is
                    // overwritten.
                    AddAttribute(xmlElement, NamespaceAttribute, ns);
                }

                return xmlElement;
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("Unable to obtain valid XML from data.", ex);
                }

                // The exception is logged and rethrown unchanged, so callers still see the
                // original parse or IO failure.
                throw;
            }
        }

        /// <summary>
        /// Obtain the namespace set on an element by helper methods.
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        public static string GetNamespace(XmlElement xmlNode)
        {
            return GetStringFromNode(xmlNode, NamespaceAttribute);
        }

        /// <summary>
        /// Write command to stream.
        /// Sets up compression if required for sending.
        /// </summary>
        /// <param name="xmlCommand"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static bool WriteCommandToStream(XmlNode xmlCommand, Stream stream)
        {
            // Only the node passed in is checked, so the compression flag must be on this element
            // and not a child. A missing or invalid value means no compression.
            var compression = GetBooleanFromNode(xmlCommand, CompressionAttribute, false);
            if (compression)
            {
                // leaveOpen keeps the caller's stream open when the deflate wrapper is disposed.
                stream = new DeflateStream(stream, CompressionMode.Compress, leaveOpen: true);
            }

            // No BOM and no XML declaration, so the first byte on the wire is the start of the
            // root element.
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = true
            };

            // The writer is disposed before the deflate stream, so all XML reaches the compressor
            // first.
            using (var writer = XmlWriter.Create(stream, settings))
            {
                xmlCommand.WriteTo(writer);
                writer.Flush();
            }

            if (compression)
            {
                // Disposing the deflate stream writes the final compressed block. Without this,
                // the receiver gets truncated data. The underlying stream remains open.
                stream.Dispose();
            }

            // The return value tells the caller whether the bytes written were deflated.
            return compression;
        }

        /// <summary>
        /// Create a new element XML document, with a specified command, optional namespace and optional compression for results.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="ns"></param>
        /// <param name="compress"></param>
        /// <returns></returns>
        public static XmlElement CreateCommand(string command, string ns = null, bool compress = false)
        {
            var document = new XmlDocument();
            // The new element is not attached as the document's root. OwnerDocument gives access
            // to the document for adding further children and attributes.
            var xmlElement = document.CreateElement(command);
            if (ns != null)
            {
                AddAttribute(xmlElement, NamespaceAttribute, ns);
            }

            if (compress)
            {
                EnableCompression(xmlElement);
            }

            return xmlElement;
        }

        /// <summary>
        /// Enable compression on supplied element - should be the document element, not a child. 
        /// </summary>
        /// <param name="element"></param>
        /// <param name="compress"></param>
        public static void EnableCompression(XmlElement element, bool compress = true)
        {
            if (compress)
            {
                // The value is stored as the XML boolean "true", which GetBooleanFromNode reads
                // back.
                AddAttribute(element, CompressionAttribute, true);
            }
            else
            {
                RemoveAttribute(element, CompressionAttribute);
            }
        }

        /// <summary>
        /// Create an element under parent specified, with the name specified.
        /// </summary>
        /// <param name="xmlParentElement"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static XmlElement AddElement(XmlNode xmlParentElement, string name)
        {
            // OwnerDocument is null when the parent is itself an XmlDocument, in which case this
            // throws NullReferenceException.
            XmlElement xmlElement = xmlParentElement.OwnerDocument.CreateElement(name);
            xmlParentElement.AppendChild(xmlElement);
            return xmlElement;
        }

        /// <summary>
        /// Remove an attributes from an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool RemoveAttribute(XmlElement xmlElement, string name)
        {
            XmlAttribute xmlAttribute = xmlElement.Attributes[name];
            if (xmlAttribute == null)
            {
                return false;
            }

            // This returns false when the attribute is absent, so it can be called whether or not
            // the attribute was set.
            xmlElement.Attributes.Remove(xmlAttribute);
            return true;
        }
        
        /// <summary>
        /// Add a string attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, string value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = value;
            // SetAttributeNode replaces an attribute of the same name, so repeated calls keep only
            // the last value.
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a bool attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, bool value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add an integer attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, int value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a double attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, double value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a long attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, long value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a unsigned integer attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, uint value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add an enumerated attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, Enum value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlSerializerHelper.EnumToXml(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a portal address attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, EvbelioAddress value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            // Only the numeric Address is written. GetPortalAddressFromNode reads it back as a
            // ushort.
            newAttr.Value = XmlConvert.ToString(value.Address);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a GUID attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, Guid value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a TimeSpan attribute to an element.
        /// Note: Timespan is interpreted as ISO durations, not as .NET timespans.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, TimeSpan value)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            // This writes an ISO duration (for example "PT1M30S"), matching the first parse
            // attempt in GetTimeSpanFromNode.
            newAttr.Value = XmlConvert.ToString(value);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a timestamp attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="dateTime"></param>
        /// <param name="dateTimeOption"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, DateTime dateTime,
            XmlDateTimeSerializationMode dateTimeOption)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = XmlConvert.ToString(dateTime, dateTimeOption);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add an IP address attribute to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="ipAddress"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, IPAddress ipAddress)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            newAttr.Value = ipAddress.ToString();
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Add a binary data attribute (encoded as Base64) to an element.
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public static void AddAttribute(XmlElement xmlElement, string name, byte[] data)
        {
            XmlAttribute newAttr = xmlElement.OwnerDocument.CreateAttribute(name);
            // A null array throws ArgumentNullException. An empty array is written as an empty
            // attribute.
            newAttr.Value = Convert.ToBase64String(data);
            xmlElement.SetAttributeNode(newAttr);
        }

        /// <summary>
        /// Set the result and diagnostic result of a command to a response. 
        /// </summary>
        /// <param name="xmlResponse"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticSuccess"></param>
        public static void SetResult(XmlElement xmlResponse, string result,
            bool? diagnosticSuccess = null)
        {
            AddAttribute(xmlResponse, "result", result);
            if (diagnosticSuccess != null)
            {
                XmlAttribute newAttr =
                    xmlResponse.OwnerDocument.CreateAttribute("success", "urn://evbelio.diagnostics");
                newAttr.Value = XmlConvert.ToString(diagnosticSuccess.Value);
                xmlResponse.SetAttributeNode(newAttr);
            }
        }

        /// <summary>
        /// Determine the "diagnostic" value of a command given the result value.
        /// </summary>
        /// <param name="xmlResponse"></param>
        /// <exception cref="T:System.FormatException">The diagnostic success value is not in the correct format.</exception>
        /// <returns></returns>
        public static bool GetDiagnoticsSuccess(XmlElement xmlResponse)
        {
            // The lookup is by local name and namespace URI, so the prefix used in the document
            // does not matter.
            var successValueString = xmlResponse.Attributes?["success", "urn://evbelio.diagnostics"]?.Value;
            if (!string.IsNullOrEmpty(successValueString))
            {
                // An explicit flag takes precedence over the result string. A value that is not an
                // XML boolean throws FormatException.
                return XmlConvert.ToBoolean(successValueString);
            }

            var result = GetStringFromNode(xmlResponse, "result");
            // With no flag, the command counts as successful only when result is exactly "ok"
            // (case-sensitive). A missing result counts as failure.
            return "ok".Equals(result, StringComparison.InvariantCulture);
        }
    }
}
