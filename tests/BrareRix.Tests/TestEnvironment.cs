using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRix.Tests
{
    /// <summary>
    /// Gives the test run its own settings folder before any setting is read.
    /// </summary>
    internal static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "brarerix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("BRARERIX_SETTINGS_DIR", folder);
        }
    }
}
