using System;
using System.IO;
using System.Xml.Serialization;

namespace Norreren.Util.LinkedContactUpdater.Config
{
    /// <summary>
    /// Keeps the settings as one XML file in the folder it is given.
    /// </summary>
    public class ConfigManager
    {
        private const string FileName = "PrimaryContactTool.xml";
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ConfigItem));
        private readonly string configPath;

        public ConfigManager(string folder)
        {
            configPath = Path.Combine(folder, FileName);
        }

        /// <summary>
        /// Null when the file is missing, empty or unreadable.
        /// </summary>
        public ConfigItem LoadConfig()
        {
            try
            {
                using (FileStream stream = File.OpenRead(configPath))
                    return (ConfigItem)serializer.Deserialize(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void SaveConfig(ConfigItem item)
        {
            using (FileStream stream = File.Create(configPath))
                serializer.Serialize(stream, item);
        }
    }
}
