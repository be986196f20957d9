/*
 * Bit flags for the kinds and targets of implicit use.
 */
using System;

namespace Welneza.Common.Utility.Resharper
{
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Default is 7, the union of Access, Assign and fixed-signature instantiation (1|2|4).
    /// </summary>
    Default = 7,
    Access = 1,
    Assign = 2,
    InstantiatedWithFixedConstructorSignature = 4,
    InstantiatedNoFixedConstructorSignature = 8
  }

  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = 1,
    Itself = 1,
    Members = 2,
    /// <summary>
    /// WithMembers is 3, Itself|Members; Default and Itself share the value 1.
    /// </summary>
    WithMembers = 3
  }
}
