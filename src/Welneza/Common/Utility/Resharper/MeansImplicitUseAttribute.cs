using System;

namespace Welneza.Common.Utility.Resharper
{
   /// <summary>
   /// Can be applied to attributes, type parameters, and parameters of a type assignable from <see cref="Type"/> .
   /// When applied to an attribute, the decorated attribute behaves the same as <see cref="UsedImplicitlyAttribute"/>.
   /// When applied to a type parameter or to a parameter of type <see cref="Type"/>,
   /// indicates that the actual type passed to this parameter is used implicitly.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.GenericParameter)]
   public sealed class MeansImplicitUseAttribute : Attribute
   {
      /// <summary>
      /// The defaults mirror UsedImplicitlyAttribute, so a bare [MeansImplicitUse] carries the same
      /// flags as a bare [UsedImplicitly].
      /// </summary>
      public MeansImplicitUseAttribute()
         : this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
      {
      }

      public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
         : this(useKindFlags, ImplicitUseTargetFlags.Default)
      {
      }

      public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
         : this(ImplicitUseKindFlags.Default, targetFlags)
      {
      }

      /// <summary>
      /// Every other constructor chains here. The flags cannot change afterwards because the
      /// setters are private.
      /// </summary>
      public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
      {
         UseKindFlags = useKindFlags;
         TargetFlags = targetFlags;
      }

      /// <summary>
      /// Marked so that code analysis does not report these getters as unused.
      /// </summary>
      [UsedImplicitly]
      public ImplicitUseKindFlags UseKindFlags { get; private set; }

      [UsedImplicitly]
      public ImplicitUseTargetFlags TargetFlags { get; private set; }
   }
}
