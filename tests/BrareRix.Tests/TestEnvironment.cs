using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareRix.Tests
{
    /// <summary>
    /// Gives the test run its own settings folder, and points the app at the test run's API
    /// server (ApiServer), before any setting is read.
    /// </summary>
    internal static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void Init()
        {
            var folder = Path.Combine(Path.GetTempPath(), "brarerix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("BRARERIX_SETTINGS_DIR", folder);
            Environment.SetEnvironmentVariable("BRARERIX_API_BASE_URL", ApiServer.BaseUrl);
        }
    }
}
