using System.Drawing;

namespace PrimaryContactTool.ActPlugin
{
    /// <summary>
    /// The plug-in's command names, captions and messages. Command names are addresses under the
    /// Tools menu of the menu bar, split by Separator; view and toolbar names that are compared
    /// after ToUpper are upper case.
    /// </summary>
    public static class UiLabels
    {
        public const string Separator = "/";
        public const string CommandBarName = "Connected Menus";
        public const string SettingsCommandName = "menu/tools/primary-contact-settings";
        public const string FindPrimaryCommandName = "menu/tools/find-primary-contacts";
        public const string SetPrimaryCommandName = "menu/tools/set-primary-contact";
        public const string CommandPrefix = "PrimaryContactTool.";
        public const string ToolbarCommandSuffix = "SetPrimaryContact";
        public const string ToolbarName = "Contact Detail Toolbar";
        public const string DefaultToolbarName = "DEFAULT TOOLBAR";
        public const string ContactDetailView = "CONTACT DETAIL VIEW";
        public static readonly Icon ToolbarIcon = SystemIcons.Application;

        public const string PrimaryContactTool = "Primary Contact Tool";
        public const string Settings = "Primary Contact Settings...";
        public const string ShowPrimaryContacts = "Find Primary Contacts";
        public const string SetPrimary = "Set Primary Contacts...";
        public const string PrimaryQuery = "Primary Contact";
        public const string CompanyListName = "Company";
        public const string TrueValue1 = "TRUE";
        public const string TrueValue2 = "YES";
        public const string TrueValue3 = "1";

        public const string CreateToolbarButtonEx = "The commands of ";
        public const string CreateToolbarButtonEx2 = " could not be added: ";
        public const string PrimaryFieldMissing = "The contact field '" + Common.PrimaryField + "' is missing.";
        public const string PrimaryFieldMissingWarning = PrimaryFieldMissing + " Ask an administrator to log on and create it.";
        public const string CreatePrimaryFieldQuestion = "The contact field '" + Common.PrimaryField + "' is missing. Create it now?";
        public const string AddedFieldToDB = "The field was added to the database.";
        public const string CreateField = "Creating the field";
        public const string Failed = " failed: ";
        public const string NoActiveContacts = "The current lookup holds no contacts.";
        public const string SetPrimaryQuestion = " contacts will each become the primary contact of their company. Go on?";
        public const string SetPrimaryQuestion1 = "Move the sub-records of each company to its primary contact too?";
        public const string SetPrimaryQuestion2 = "Move the sub-records of the company to this contact too?";
        public const string SetPrimaryComplete = "The primary contacts are set.";
        public const string PrimarySetMessage = "The contact ";
        public const string PrimarySetCompany = " is now the primary contact of ";
        public const string PrimarySetEnd = ".";
        public const string NoCompanyError = "The contact ";
        public const string NoCompanyError2 = " has no company.";
    }
}
