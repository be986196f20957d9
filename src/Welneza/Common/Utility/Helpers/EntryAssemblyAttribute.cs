using System;

namespace Welneza.Common.Utility.Helpers
{
   /// <summary>
   /// Marks the entry assembly.
   /// </summary>
   [AttributeUsage(AttributeTargets.Assembly)]
   public sealed class EntryAssemblyAttribute : Attribute { }
}
