// Stand-in for the licence server, which can't be had here: it confirms no key, for any computer.
namespace LicenseServer
{
    public static class ActivationService
    {
        public static bool Confirm(string key, string computerId)
        {
            return false;
        }
    }
}
