// Stand-in for Microsoft.AppCenter (not served here): records the start call and prints it;
// nothing is sent anywhere. The install id is a Guid made once per process.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly Guid mInstallId = Guid.NewGuid();

        public static bool Configured { get; private set; }

        public static string AppSecret { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Configured = true;
            var names = string.Join(", ", (services ?? new Type[0]).Where(s => s != null).Select(s => s.Name));
            Console.WriteLine("[AppCenter] Start(" + appSecret + ") services: " + names);
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            return Task.FromResult<Guid?>(mInstallId);
        }
    }
}
