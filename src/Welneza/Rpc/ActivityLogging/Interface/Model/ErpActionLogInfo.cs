/*
 * Data contract for one logged ERP action, with enums for its ERP type and action state. The
 * EnumLocalization and FieldLocalization attributes attach to each enum and member a localization
 * key equal to its name.
 */
using System;
using System.Runtime.Serialization;
using Welneza.Rpc.Localization;

namespace Welneza.Rpc.ActivityLogging.Interface.Model
{
  /// <summary>
  /// These enums carry no DataContract attribute, so they are serialized by member name, and
  /// renaming a member changes the wire format.
  /// </summary>
  [EnumLocalization("ErpType")]
  public enum ErpType
  {
    [FieldLocalization("Material")]
    Material,
    [FieldLocalization("Recipe")]
    Recipe,
    [FieldLocalization("ProductionRequest")]
    ProductionRequest
  }

  [EnumLocalization("ErpActionState")]
  public enum ErpActionState
  {
    [FieldLocalization("Added")]
    Added,
    [FieldLocalization("Updated")]
    Updated,
    [FieldLocalization("Failed")]
    Failed,
    [FieldLocalization("Deleted")]
    Deleted
  }

  /// <summary>
  /// One ERP action as logged; Id is the one RetryErpActionAsync takes.
  /// </summary>
  [DataContract(Namespace = "urn:Welneza.Rpc.ActivityLogging")]
  public class ErpActionLogInfo
  {
    /// <summary>
    /// Each DataMember is serialized under its property name in the activity logging namespace, so
    /// renaming a property changes the contract.
    /// </summary>
    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public DateTime TimestampUtc { get; set; }

    [DataMember]
    public ErpType ErpType { get; set; }

    [DataMember]
    public ErpActionState State { get; set; }

    [DataMember]
    public string ObjectId { get; set; }

    [DataMember]
    public string Message { get; set; }
  }
}
