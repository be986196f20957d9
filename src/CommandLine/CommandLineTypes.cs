/*
 * Declares the kinds of error a command-line parse can report, and whether a parse result is
 * Parsed or NotParsed.
 */
namespace CommandLine
{
  /// <summary>
  /// No member has an explicit value, so each number follows its position, and inserting a member
  /// shifts every later value.
  /// </summary>
  public enum ErrorType
  {
    BadFormatTokenError,
    MissingValueOptionError,
    UnknownOptionError,
    MissingRequiredOptionError,
    MutuallyExclusiveSetError,
    BadFormatConversionError,
    SequenceOutOfRangeError,
    RepeatedOptionError,
    NoVerbSelectedError,
    BadVerbSelectedError,
    HelpRequestedError,
    HelpVerbRequestedError,
    VersionRequestedError,
    SetValueExceptionError,
    InvalidAttributeConfigurationError,
    MissingGroupOptionError,
    GroupOptionAmbiguityError,
    MultipleDefaultVerbsError
  }

  public enum ParserResultType
  {
    Parsed,
    NotParsed
  }
}
