// Stand-in for Syncfusion.Licensing. The key given is kept as it is; nothing is validated or unlocked
// by it, and no key is made here.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static string _licenseKey;

        public static void RegisterLicense(string licenseKey)
        {
            _licenseKey = licenseKey;
        }
    }
}
