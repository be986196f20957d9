/*
 * Holds a location name and comment, and joins whichever are non-empty with ", " for display.
 */
using System.Collections.Generic;

namespace Welneza.Evbelio.Protocol.CommandCommon
{
    public class LocationInfo
    {
        public string Name { get; set; }
        
        public string Comment { get; set; }

        public override string ToString()
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(Name))
            {
                result.Add(Name);
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                result.Add(Comment);
            }

            // With only a comment set, the result is the comment alone with no leading separator,
            // and with neither set it is empty.
            return string.Join(", ", result);
        }
    }
}
