/*
 * Defines integer codes as enum members: Unknown at -1, then Value0 through Value72 mapped one to
 * one to 0 through 72. The enum carries a localization section and every member carries a
 * localization key. Together they form the same section-and-key pair that ISectionAndKey exposes
 * and the translators' Translate methods take. Each numbered member uses the decimal text of its
 * own value as its key, while Unknown uses a named key instead.
 */
using System.Xml.Serialization;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.Global.Types
{
    /// <summary>
    /// Section is set once on the enum and shared by every member below, so each member's attribute
    /// names only its key.
    /// </summary>
    [EnumLocalization(Section = "UnitType")]
    public enum UnitType
    {
        /// <summary>
        /// Unknown is -1 rather than 0, so 0 stays a real member. As a result, default(UnitType)
        /// and a zeroed field are Value0, not Unknown.
        /// </summary>
        [FieldLocalization(Key = "NoValueType")]
        Unknown = -1,

        /// <summary>
        /// From here on, each key is the decimal text of the member's value: Value0 has key 0 and
        /// Value15 has key 15. A new member that breaks this pattern gets a key that no longer
        /// matches its number.
        /// </summary>
        [FieldLocalization(Key = "0")]
        Value0 = 0,

        [FieldLocalization(Key = "1")]
        Value1 = 1,

        [FieldLocalization(Key = "2")]
        Value2 = 2,

        [FieldLocalization(Key = "3")]
        Value3 = 3,

        [FieldLocalization(Key = "4")]
        Value4 = 4,

        [FieldLocalization(Key = "5")]
        Value5 = 5,
        [FieldLocalization(Key = "6")]
        Value6 = 6,
        [FieldLocalization(Key = "7")]
        Value7 = 7,
        [FieldLocalization(Key = "8")]
        Value8 = 8,
        [FieldLocalization(Key = "9")]
        Value9 = 9,
        [FieldLocalization(Key = "10")]
        Value10 = 10,
        [FieldLocalization(Key = "11")]
        Value11 = 11,
        [FieldLocalization(Key = "12")]
        Value12 = 12,
        [FieldLocalization(Key = "13")]
        Value13 = 13,
        [FieldLocalization(Key = "14")]
        Value14 = 14,
        [FieldLocalization(Key = "15")]
        Value15 = 15,
        /// <summary>
        /// The values run without gaps from -1 to 72, which makes 74 members in all.
        /// </summary>
        [FieldLocalization(Key = "16")]
        Value16 = 16,
        [FieldLocalization(Key = "17")]
        Value17 = 17,
        [FieldLocalization(Key = "18")]
        Value18 = 18,
        [FieldLocalization(Key = "19")]
        Value19 = 19,
        [FieldLocalization(Key = "20")]
        Value20 = 20,
        [FieldLocalization(Key = "21")]
        Value21 = 21,
        [FieldLocalization(Key = "22")]
        Value22 = 22,
        [FieldLocalization(Key = "23")]
        Value23 = 23,
        [FieldLocalization(Key = "24")]
        Value24 = 24,
        [FieldLocalization(Key = "25")]
        Value25 = 25,
        [FieldLocalization(Key = "26")]
        Value26 = 26,
        /// <summary>
        /// Value72 is the highest member. A cast such as (UnitType)73 still compiles and runs, but
        /// it yields a value with no named member and therefore no key attribute, and
        /// Enum.IsDefined returns false for it.
        /// </summary>
        [FieldLocalization(Key = "27")]
        Value27 = 27,
        [FieldLocalization(Key = "28")]
        Value28 = 28,
        [FieldLocalization(Key = "29")]
        Value29 = 29,
        [FieldLocalization(Key = "30")]
        Value30 = 30,
        [FieldLocalization(Key = "31")]
        Value31 = 31,
        [FieldLocalization(Key = "32")]
        Value32 = 32,
        [FieldLocalization(Key = "33")]
        Value33 = 33,
        [FieldLocalization(Key = "34")]
        Value34 = 34,
        [FieldLocalization(Key = "35")]
        Value35 = 35,
        [FieldLocalization(Key = "36")]
        Value36 = 36,
        [FieldLocalization(Key = "37")]
        Value37 = 37,
        [FieldLocalization(Key = "38")]
        Value38 = 38,
        [FieldLocalization(Key = "39")]
        Value39 = 39,
        [FieldLocalization(Key = "40")]
        Value40 = 40,
        [FieldLocalization(Key = "41")]
        Value41 = 41,
        [FieldLocalization(Key = "42")]
        Value42 = 42,
        [FieldLocalization(Key = "43")]
        Value43 = 43,
        [FieldLocalization(Key = "44")]
        Value44 = 44,
        [FieldLocalization(Key = "45")]
        Value45 = 45,
        [FieldLocalization(Key = "46")]
        Value46 = 46,
        [FieldLocalization(Key = "47")]
        Value47 = 47,
        [FieldLocalization(Key = "48")]
        Value48 = 48,
        [FieldLocalization(Key = "49")]
        Value49 = 49,
        [FieldLocalization(Key = "50")]
        Value50 = 50,
        [FieldLocalization(Key = "51")]
        Value51 = 51,
        [FieldLocalization(Key = "52")]
        Value52 = 52,
        [FieldLocalization(Key = "53")]
        Value53 = 53,
        [FieldLocalization(Key = "54")]
        Value54 = 54,
        [FieldLocalization(Key = "55")]
        Value55 = 55,
        [FieldLocalization(Key = "56")]
        Value56 = 56,
        [FieldLocalization(Key = "57")]
        Value57 = 57,
        [FieldLocalization(Key = "58")]
        Value58 = 58,
        [FieldLocalization(Key = "59")]
        Value59 = 59,
        [FieldLocalization(Key = "60")]
        Value60 = 60,
        [FieldLocalization(Key = "61")]
        Value61 = 61,
        [FieldLocalization(Key = "62")]
        Value62 = 62,
        [FieldLocalization(Key = "63")]
        Value63 = 63,
        [FieldLocalization(Key = "64")]
        Value64 = 64,
        [FieldLocalization(Key = "65")]
        Value65 = 65,
        [FieldLocalization(Key = "66")]
        Value66 = 66,
        [FieldLocalization(Key = "67")]
        Value67 = 67,
        [FieldLocalization(Key = "68")]
        Value68 = 68,
        [FieldLocalization(Key = "69")]
        Value69 = 69,
        [FieldLocalization(Key = "70")]
        Value70 = 70,
        [FieldLocalization(Key = "71")]
        Value71 = 71,
        [FieldLocalization(Key = "72")]
        Value72 = 72,
    }
}
