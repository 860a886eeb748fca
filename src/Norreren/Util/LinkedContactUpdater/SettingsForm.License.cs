using System.ComponentModel;

namespace Norreren.Util.LinkedContactUpdater
{
    public partial class SettingsForm
    {
        /// <summary>
        /// Throws a LicenseException unless the licence is activated.
        /// </summary>
        private static void ValidateLicense(SettingsForm form)
        {
            if (!QLicenseManager.GetInstance.IsLicenseActivated())
                throw new LicenseException(typeof(SettingsForm), form);
        }
    }
}
