/*
 * Small value carriers and dictionary types for attaching named string properties and numeric
 * metrics to log entries; the struct constructors feed the params constructors of the
 * dictionaries.
 */
using System.Collections.Generic;

namespace Welneza.Rpc.Logging
{
    public struct LogProp
    {
        public string Property { get; }
        public string Value { get; }

        public LogProp(string property, object value)
        {
            Property = property;
            // Stores the text form of the value, so a null value stays null rather than becoming
            // an empty string.
            Value = value?.ToString();
        }
    }

    public struct LogMetric
    {
        public string Metric { get; }
        public double Value { get; }

        public LogMetric(string metric, double value)
        {
            Metric = metric;
            Value = value;
        }
    }

    public class LogProps : Dictionary<string, string>
    {
        public LogProps()
        {
        }

        public LogProps(string property, object value)
        {
            Add(property, value?.ToString());
        }

        public LogProps(params LogProp[] propValues)
        {
            // Uses Dictionary.Add, so a repeated property name throws ArgumentException and a null
            // name throws ArgumentNullException.
            foreach (var kvp in propValues)
                Add(kvp.Property, kvp.Value);
        }
    }

    public class LogMetrics : Dictionary<string, double>
    {
        public LogMetrics()
        {
            
        }

        /// <summary>
        /// Wraps the single pair in a one-element array and hands it to the params constructor.
        /// </summary>
        public LogMetrics(string metric, double value) : this(new[] { new LogMetric(metric, value) })
        {
        }

        public LogMetrics(params LogMetric[] metricValues)
        {
            foreach (var kvp in metricValues)
                Add(kvp.Metric, kvp.Value);
        }
    }
    
}
