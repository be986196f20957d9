/*
 * Typed wrappers over System.Enum for the enum type T: parsing, case-insensitive unless told
 * otherwise, listing values, and mapping member names to DescriptionAttribute or
 * EnumMemberAttribute text. T is not constrained to enums. Only ToList checks this itself, while
 * the other methods fail inside the Enum calls for a non-enum T.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Welneza.Common.Utility.Helpers
{
    public static class EnumHelper<T>
    {
        #region Public Methods and Operators

        public static T Parse( string value )
        {
            return Parse( value, true );
        }


        public static T Parse( string value, bool ignoreCase )
        {
            // Enum.Parse also accepts numeric text and comma-separated names, so "3" parses even
            // when no member has the value 3.
            return (T)Enum.Parse( typeof( T ), value, ignoreCase );
        }


        public static bool TryParse( string value, out T returnedValue )
        {
            return TryParse( value, true, out returnedValue );
        }


        public static bool TryParse( string value, bool ignoreCase, out T returnedValue )
        {
            // Any exception, including one for null or unknown text, becomes false with
            // default(T).
            try { returnedValue = (T)Enum.Parse( typeof( T ), value, ignoreCase ); return true; }
            catch { returnedValue = default( T ); return false; }
        }


        /// <summary>
        /// Gets a list of values from an enum
        /// </summary>
        /// <returns></returns>
        public static IList<T> ToList()
        {
            Type enumType = typeof( T );

            if( !enumType.IsEnum )
                throw new ArgumentException( "T must be of type System.Enum" );

            // The result is backed by an array, so adding or removing items throws
            // NotSupportedException.
            return (T[])Enum.GetValues( enumType );
        }


        public static string GetDescription( string value )
        {
            Type enumType = typeof( T );

            // Matches a member name in the current culture, ignoring case; numeric text never
            // matches a name, so it yields an empty string.
            string memberName = ( from m in Enum.GetNames( enumType )
                                  where m.Equals( value, StringComparison.CurrentCultureIgnoreCase )
                                  select m )
                .FirstOrDefault();

            if( memberName == null )
                return string.Empty;

            object[] attrs = enumType.GetField( memberName ).GetCustomAttributes( typeof( DescriptionAttribute ), false );
            if( attrs.Length == 0 )
                return memberName;

            return ( (DescriptionAttribute)attrs[0] ).Description;
        }


        public static IList<string> GetEnumMemberList()
        {
            Type enumType = typeof( T );

            // Each name maps to its EnumMemberAttribute value when present, otherwise to the name
            // itself, in GetNames order.
            return ( from m in Enum.GetNames( enumType )
                     let field = enumType.GetField( m )
                     let attrs = field.GetCustomAttributes( typeof( EnumMemberAttribute ), false )
                     select attrs.Length == 0 ? m : ( (EnumMemberAttribute)attrs[0] ).Value )
                .ToList();
        }
        #endregion
    }
}
