using System;
using System.IO;
using Xunit;

// Much of the library keeps process-wide state (log context, factory, translator).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bootstrapper4.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "Bootstrapper4.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
