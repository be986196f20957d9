using Welneza.Rpc.Localization;

namespace Welneza.Rpc.ActivityLogging.Interface.Model
{
  /// <summary>
  /// ERP entity kinds; each member carries a localization key, so renaming a member does not change
  /// its displayed text.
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

  /// <summary>
  /// State of an ERP action as shown in the log, localized by field key.
  /// </summary>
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
}
