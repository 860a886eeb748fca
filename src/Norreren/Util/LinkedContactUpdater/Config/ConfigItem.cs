using System.Collections;
using System.Xml.Serialization;

namespace Norreren.Util.LinkedContactUpdater.Config
{
    /// <summary>
    /// The plug-in's settings: the sub-entity tables that Set Primary leaves alone, whether it
    /// copies the primary contact's record manager, and the toolbar button's caption.
    /// </summary>
    public class ConfigItem
    {
        public ConfigItem()
        {
            TablesToExlcude = new ArrayList();
            CopyRecordManager = false;
            ToolbarCaption = "Set Primary";
        }

        [XmlArrayItem(typeof(string))]
        public ArrayList TablesToExlcude { get; set; }
        public bool CopyRecordManager { get; set; }
        public string ToolbarCaption { get; set; }
    }
}
