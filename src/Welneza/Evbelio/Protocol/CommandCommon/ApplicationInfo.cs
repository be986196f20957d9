/*
 * Holds three optional text fields that describe an application, and joins the non-empty ones into
 * one line separated by commas.
 */
using System.Collections.Generic;

namespace Welneza.Evbelio.Protocol.CommandCommon
{
    public class ApplicationInfo
    {
        public string AssemblyName { get; set; }
        
        public string Version { get; set; }
        
        public string Information { get; set; }

        public override string ToString()
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(AssemblyName))
            {
                result.Add(AssemblyName);
            }

            if (!string.IsNullOrEmpty(Version))
            {
                result.Add(Version);
            }

            if (!string.IsNullOrEmpty(Information))
            {
                result.Add(Information);
            }

            // Null or empty fields are skipped, so AssemblyName "A" and Version "1.2" with no
            // Information give "A, 1.2", and with all three empty the result is an empty string.
            return string.Join(", ", result);
        }
    }
}
