/*
 * Reads and writes an integer version entry in a SerializationInfo under the fixed name in
 * VersionName.
 */
using System;
using System.Runtime.Serialization;

namespace Welneza.Common.Utility.Helpers
{
    public static class SerializationInfoHelper
    {
        #region Fields

        private const string VersionName = "_version";
        #endregion Fields

        #region Public Methods and Operators

        public static int GetVersion(this SerializationInfo info)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            // Scans the entries first because GetInt32 throws SerializationException for a missing
            // name; absent means version 0.
            while(enumerator.MoveNext())
            {
                if(enumerator.Current.Name == VersionName)
                {
                    return info.GetInt32(VersionName);
                }
            }

            return 0;
        }


        public static void AddVersion(this SerializationInfo info, int version)
        {
            // Zero stands for no stored version, which GetVersion returns, so only positive
            // versions are written.
            if(version <= 0)
                throw new ArgumentOutOfRangeException(nameof(version), version, "Positive value required.");
            info.AddValue(VersionName, version);
        }
        #endregion Public Methods and Operators
    }
}
