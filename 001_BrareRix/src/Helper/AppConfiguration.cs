using System;
using System.IO;
using Newtonsoft.Json;

namespace BrareRix.Helper
{
    /// <summary>
    /// Settings shipped in appsettings.json (embedded). ApiBaseUrl, ApiVersion and Secret can be
    /// overridden by the environment variables BRARERIX_API_BASE_URL, BRARERIX_API_VERSION and
    /// BRARERIX_SECRET, so a run can point the app at the API on this machine.
    /// </summary>
    public class AppConfiguration
    {
        private static readonly Lazy<AppConfiguration> mInstance = new Lazy<AppConfiguration>(Load);
        public static AppConfiguration Instance => mInstance.Value;

        public string ApiBaseUrl { get; set; }
        public string ApiVersion { get; set; }
        public string Secret { get; set; }
        public string AppColor { get; set; }
        public string AppVersion { get; set; }

        private static AppConfiguration Load()
        {
            using (var stream = typeof(AppConfiguration).Assembly.GetManifestResourceStream("BrareRix.appsettings.json"))
            using (var reader = new StreamReader(stream))
            {
                var configuration = JsonConvert.DeserializeObject<AppConfiguration>(reader.ReadToEnd());
                configuration.ApiBaseUrl = Environment.GetEnvironmentVariable("BRARERIX_API_BASE_URL") ?? configuration.ApiBaseUrl;
                configuration.ApiVersion = Environment.GetEnvironmentVariable("BRARERIX_API_VERSION") ?? configuration.ApiVersion;
                configuration.Secret = Environment.GetEnvironmentVariable("BRARERIX_SECRET") ?? configuration.Secret;
                return configuration;
            }
        }
    }
}
