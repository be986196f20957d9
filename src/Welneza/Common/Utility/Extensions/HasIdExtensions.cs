using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Welneza.Common.Utility;
using Welneza.Common.Utility.Helpers;
using Welneza.Rpc.Global.Interfaces;
using Welneza.Rpc.Global.Logging;
using Welneza.Rpc.Global.Model;
using Welneza.Rpc.Logging;

namespace Welneza.Common.Utility.Extensions {
    public static class HasIdExtensions {
        /// <summary>
        /// Items are matched by Id and merged with UpdateModelFrom; any failure is logged and
        /// swallowed, leaving the destination partly updated.
        /// </summary>
        public static void UpdateFrom<THasId>(this IList<THasId> destination, IEnumerable<THasId> source) where THasId : IHasId {
            try {
                // The last argument is true here and false in UpdateFromSubscription, the only
                // difference in how the two overloads sync.
                CollectionUtils.UpdateFrom(destination, source, (s, d) => s.Id == d.Id, (s, d) => d.UpdateModelFrom(s), null, null, true);
            } catch (Exception exc) {
                Log.Exception(LogLevel.Error, "Unable to update collection.", exc, new LogProps(
                    new LogProp("type", typeof(THasId))
                ));
            }
        }

        /// <summary>
        /// Updates "THasId" collection (list etc.) with data that exists in the received "")
        /// </summary>
        /// <typeparam name="THasId">The type of the has id.</typeparam>
        /// <param name="destination">The destination (init/new) collection.</param>
        /// <param name="source">The source (new) collection.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="sourceLineNumber">The source line number.</param>
        public static void UpdateFromSubscription<THasId>(this IList<THasId> destination, IEnumerable<THasId> source, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0) where THasId : IHasId {
            // Caller member, file and line are filled by the compiler so the log shows which call
            // site failed.
            try {
                CollectionUtils.UpdateFrom(destination, source, (s, d) => s.Id == d.Id, (s, d) => d.UpdateModelFrom(s), null, null, false);
            } catch (Exception exc) {
                Log.Exception(LogLevel.Error, "Unable to update collection.", exc, new LogProps(
                    new LogProp("type", typeof(THasId)),
                    new LogProp("member", memberName),
                    new LogProp("file", sourceFilePath),
                    new LogProp("line", sourceLineNumber)
                ));
            }
        }

    }
}
