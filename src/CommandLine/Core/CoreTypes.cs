/*
 * Internal tags for name lookup outcomes, option-or-value specifications, target shapes and token
 * kinds.
 */
namespace CommandLine.Core
{
  internal enum NameLookupResult
  {
    NoOptionFound,
    BooleanOptionFound,
    OtherOptionFound
  }

  internal enum SpecificationType
  {
    Option,
    Value
  }

  internal enum TargetType
  {
    Switch,
    Scalar,
    Sequence
  }

  internal enum TokenType
  {
    Name,
    Value
  }
}
