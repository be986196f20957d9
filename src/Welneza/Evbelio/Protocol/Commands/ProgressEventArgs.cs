/*
 * Event data pairing a progress value with the name of its section, both fixed at construction.
 */
using System;

namespace Welneza.Evbelio.Protocol.Commands
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int progress, string section)
        {
            Progress = progress;
            Section = section;
        }

        public int Progress { get; }

        public string Section { get; }
    }
}
