using System;

namespace Welneza.Common.Utility.Resharper
{
   /// <summary>
   /// Should be used on attributes and causes ReSharper
   /// to not mark symbols marked with such attributes
   /// as unused (as well as by other usage inspections)
   /// </summary>
   /// <example><code>
   /// [UsedImplicitly(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.WithMembers)]
   /// public class TestClassAttribute : Attribute {}
   ///
   /// [TestClass]
   /// public class MyTestClass // No warnings about unused types
   /// {
   /// }
   /// </code></example>
   [AttributeUsage(AttributeTargets.All)]
   public sealed class UsedImplicitlyAttribute : Attribute
   {
      /// <summary>
      /// A bare [UsedImplicitly] takes the default kind and target flags.
      /// </summary>
      public UsedImplicitlyAttribute()
          : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default) { }

      public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
          : this(useKindFlags, ImplicitUseTargetFlags.Default) { }

      public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
          : this(ImplicitUseKindFlags.Default, targetFlags) { }

      /// <summary>
      /// All shorter constructors chain here, so this is the only place the two flags are set.
      /// </summary>
      public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
      {
         UseKindFlags = useKindFlags;
         TargetFlags = targetFlags;
      }

      /// <summary>
      /// Private setters keep the flags fixed once the attribute is constructed.
      /// </summary>
      public ImplicitUseKindFlags UseKindFlags { get; private set; }
      public ImplicitUseTargetFlags TargetFlags { get; private set; }
   }
}
