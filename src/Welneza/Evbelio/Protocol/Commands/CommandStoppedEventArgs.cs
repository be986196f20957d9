using System;

namespace Welneza.Evbelio.Protocol.Commands
{
    public class CommandStoppedEventArgs : EventArgs
    {
        /// <summary>
        /// The final result code, such as "ok"; it must not be empty.
        /// </summary>
        public CommandStoppedEventArgs(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }
}
