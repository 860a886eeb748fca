using System;
using System.IO;

namespace Norreren.Util.LinkedContactUpdater
{
    /// <summary>
    /// The plug-in's licence client. It watches the stored licence file and asks the licence server
    /// whether the key in it is activated for this computer.
    /// </summary>
    public class QLicenseManager
    {
        public delegate void LicenseDeletedEventHandler(object sender, EventArgs e);

        private const string DefaultFileName = "PrimaryContactTool.lic";
        private static readonly QLicenseManager instance = new QLicenseManager();
        private string licensePath;
        private FileSystemWatcher watcher;

        public event LicenseDeletedEventHandler LicenseDeleted;

        public static QLicenseManager GetInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// Takes the licence file (null: the one beside the plug-in) and watches it for deletion.
        /// </summary>
        public void Initialize(string path)
        {
            licensePath = path ?? Path.Combine(Path.GetDirectoryName(typeof(QLicenseManager).Assembly.Location), DefaultFileName);
            if (watcher != null)
                watcher.Dispose();
            watcher = new FileSystemWatcher(Path.GetDirectoryName(licensePath), Path.GetFileName(licensePath));
            watcher.Deleted += (sender, e) => LicenseDeleted?.Invoke(this, EventArgs.Empty);
            watcher.EnableRaisingEvents = true;
        }

        public bool IsLicenseActivated()
        {
            if (licensePath == null || !File.Exists(licensePath))
                return false;
            string key = File.ReadAllText(licensePath).Trim();
            return key.Length > 0 && LicenseServer.ActivationService.Confirm(key, Environment.MachineName);
        }
    }
}
