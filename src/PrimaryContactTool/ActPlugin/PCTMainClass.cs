/*
 * Adds primary-contact handling to the host CRM application. On each logon it checks a license,
 * adds toolbar commands and makes sure a yes/no contact field marks which contact is primary for
 * its company. Setting a primary, for the current contact or for every contact in the current
 * list, runs DoJob: it flags that contact, clears the flag on the company's other contacts,
 * re-links sub-records, can copy the record manager, and pushes the linked company fields from the
 * primary contact to the company and back out to every contact. The field's descriptor is kept in
 * _PrimaryFD once EnsurePrimaryField runs, and each action checks it first and stops with a
 * warning while it is null. Settings come from a config file in the workgroup's plugin
 * supplemental folder, are reloaded on each use and fall back to defaults when none is found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.CustomEntities;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.Shared.Collections;
using Act.UI.Core;
using Act.UI;
using Act.Framework.Lookups;
using Norreren.Util.LinkedContactUpdater.Config;
using Act.Framework.Roles;
using Act.Framework.Database;
using Norreren.Util.LinkedContactUpdater;

namespace PrimaryContactTool.ActPlugin
{
    /// <summary>
    /// Plug-in entry point. The host calls OnLoad, and all later work is driven by the logon,
    /// logoff, view and command events wired from there.
    /// </summary>
    public class PCTMainClass : IPlugin
    {
        #region Properties

        /// <summary>
        /// Host application reference, set in OnLoad and used by every other member, so nothing
        /// here works before OnLoad has run.
        /// </summary>
        ActApplication _actApp;
        /// <summary>
        /// Descriptor of the yes/no contact field that marks a primary contact. It stays null until
        /// EnsurePrimaryField finds or creates the field, and every handler that relies on it
        /// checks for null first.
        /// </summary>
        ContactFieldDescriptor _PrimaryFD;
        /// <summary>
        /// Set once the contact-detail toolbar button is added and never reset in this class, so
        /// that button is added at most once per plugin instance, across any number of logons.
        /// </summary>
        bool _toolbarButtonAdded = false;

        #endregion

        #region Plug-in Methods
        public void OnLoad(ActApplication actContactApp)
        {
            // Set up window events for app loading and unloading
            _actApp = actContactApp;
            // Buttons are built after each logon, when the current user and roles are available,
            // and removed before each logoff, so a user switch rebuilds them for the new user's
            // role.
            _actApp.AfterLogon += new System.EventHandler(_CreateMenuBar);
            _actApp.BeforeLogoff += new System.EventHandler(_RemoveToolbarButtons);
        }
        #endregion

        private void _CreateMenuBar(object sender, EventArgs e)
        {
            try
            {
                var mgr = Norreren.Util.LinkedContactUpdater.QLicenseManager.GetInstance;
                // The manager is a shared instance, so the handler is removed before it is added:
                // repeated logons keep one subscription.
                mgr.LicenseDeleted -= new Norreren.Util.LinkedContactUpdater.QLicenseManager.LicenseDeletedEventHandler(mgr_LicenseDeleted);
                mgr.LicenseDeleted += new Norreren.Util.LinkedContactUpdater.QLicenseManager.LicenseDeletedEventHandler(mgr_LicenseDeleted);
                // Initialize is called on every logon with a null argument, and the activation
                // check that follows decides whether any buttons appear at all.
                mgr.Initialize(null);

                // Without an activated license nothing is added and the primary field is not
                // looked up, so _PrimaryFD keeps its earlier value, which is null on the first
                // logon.
                if (mgr.IsLicenseActivated())
                {
                    // Only managers and administrators get the settings command and the hook that
                    // adds the contact-detail button; every other role gets just the two commands
                    // below.
                    if (_actApp.ActFramework.CurrentUser.Role.RoleID == _actApp.ActFramework.Roles.Role_Manager.RoleID
                        || _actApp.ActFramework.CurrentUser.Role.RoleID == _actApp.ActFramework.Roles.Role_Administrator.RoleID)
                    {
                        _CreateToolbarButton(UiLabels.SettingsCommandName, UiLabels.Settings, null, false, Settings_ButtonClick);
                        _actApp.ViewLoaded += new ViewEventHandler(OnViewLoaded);
                    }

                    // Position 3 is passed on as the insert index among the parent control's
                    // sub-items; the other commands use the default 0, which appends.
                    _CreateToolbarButton(UiLabels.FindPrimaryCommandName, UiLabels.ShowPrimaryContacts, null, false, ShowPrimaryContacts_ButtonClick, 3);
                    _CreateToolbarButton(UiLabels.SetPrimaryCommandName, UiLabels.SetPrimary, null, false, CommandBarButton_Click);
                    // Runs after the buttons exist, so they appear even when the field is missing,
                    // and their handlers then report that it is missing.
                    EnsurePrimaryField();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the license, role or button steps lands here, and the buttons
                // added before the failure stay in place.
                MessageBox.Show(UiLabels.CreateToolbarButtonEx + UiLabels.PrimaryContactTool + UiLabels.CreateToolbarButtonEx2 + ex.Message, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Handles license removal during a session by taking away the three menu commands added in
        /// _CreateMenuBar.
        /// </summary>
        void mgr_LicenseDeleted(object sender, EventArgs e)
        {
            _RemoveToolbarButton(UiLabels.SettingsCommandName);
            _RemoveToolbarButton(UiLabels.FindPrimaryCommandName);
            _RemoveToolbarButton(UiLabels.SetPrimaryCommandName);
        }

        /// <summary>
        /// Opens the settings dialog modally and disposes it once the user closes it.
        /// </summary>
        private void Settings_ButtonClick(string sender)
        {
            SettingsForm sForm = new SettingsForm();
            sForm.ShowDialog();
            sForm.Dispose();
        }
        #region Method Handlers
        /// <summary>
        /// Logoff counterpart of _CreateMenuBar; it removes all three commands whatever the user's
        /// role was.
        /// </summary>
        private void _RemoveToolbarButtons(object sender, EventArgs e)
        {
            _RemoveToolbarButton(UiLabels.SettingsCommandName);
            _RemoveToolbarButton(UiLabels.FindPrimaryCommandName);
            _RemoveToolbarButton(UiLabels.SetPrimaryCommandName);
        }

        /// <summary>
        /// Adds a command as a sub-item of the control named by toolbarButtonName up to its last
        /// separator, and registers clickHandler under that same command name. Any button already
        /// there under that name is removed first, so repeated logons do not stack copies. Every
        /// exception is swallowed, so a missing command bar or parent control leaves the button out
        /// with no message.
        /// </summary>
        private void _CreateToolbarButton(string toolbarButtonName, string caption, Icon image, bool hasSeparator, CommandHandler clickHandler, int position = 0)
        {
            CommandBarControl commandbarControl;
            CommandBarButton commandbarButton = null;
            try
            {
                if (_IsToolbarButtonCreated(toolbarButtonName))
                {
                    _RemoveToolbarButton(toolbarButtonName);
                }

                commandbarControl = _actApp.Explorer.CommandBarCollection[UiLabels.CommandBarName]
                    .ControlCollection[_NameWithoutSeparator(toolbarButtonName)];

                // The caption serves as both text and tooltip; the command name is what ties the
                // button to the handler registered below.
                commandbarButton = new CommandBarButton(caption, caption, null, toolbarButtonName, null, null);

                commandbarButton.DisplayStyle = CommandBarControl.ItemDisplayStyle.ImageAndText;

                if (image != null)
                    commandbarButton.Icon = image;    // Add image if supplied

                commandbarButton.HasSeparator = hasSeparator; //"true" if separator, "false" if not

                // The same name is later passed to RevokeCommand when the button is removed.
                _actApp.RegisterCommand(toolbarButtonName, clickHandler, RegisterType.View);

                // 0 means append; any other value is passed as the insert position, such as 3 for
                // the find command.
                if (position == 0)
                    commandbarControl.AddSubItem(commandbarButton);
                else
                    commandbarControl.AddSubItem(commandbarButton, position);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds a button with a plain EventHandler to every command bar whose name matches
        /// toolbarName or the default toolbar name, ignoring case. Its only caller is OnViewLoaded,
        /// and its errors are shown as a bare message box.
        /// </summary>
        private void _AddToolbarButton(EventHandler clickHandler, string caption, string toolTip, string commandName, string toolbarName, Icon image)
        {
            CommandBarButton commandbarButton = new CommandBarButton(caption, toolTip, clickHandler, commandName, null, null);
            commandbarButton.Icon = image;
            commandbarButton.DisplayStyle = CommandBarControl.ItemDisplayStyle.ImageAndText;

            CommandBar commandBar = null;
            try
            {
                for (int i = 0; i < _actApp.Explorer.CommandBarCollection.Count; i++)
                {
                    commandBar = _actApp.Explorer.CommandBarCollection[i];
                    // Both sides of the first test are upper-cased, but the second test compares
                    // the upper-cased name with DefaultToolbarName as it stands, so that constant
                    // only matches if it is itself upper-case.
                    if (commandBar.Name.ToUpper().Equals(toolbarName.ToUpper())
                        || commandBar.Name.ToUpper().Equals(UiLabels.DefaultToolbarName))
                    {
                        //Remove any earlier copy of the button
                        for (int j = 0; j < commandBar.ControlCollection.Count; j++)
                        {
                            // Matching is on the command name, not the caption, so a caption
                            // changed in settings still replaces the earlier button.
                            if (commandBar.ControlCollection[j].Command.Equals(commandName))
                                commandBar.ControlCollection.RemoveAt(j);
                        }

                        commandBar.ControlCollection.Add(commandbarButton);
                        commandbarButton.IsVisible = true;
                        // Lets the UI process pending messages so the new button is drawn before
                        // the loop moves on.
                        Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// True when a control of that name already exists directly in the plugin's command bar.
        /// </summary>
        private bool _IsToolbarButtonCreated(string toolbarButtonName)
        {
            return _actApp.Explorer.CommandBarCollection[UiLabels.CommandBarName]
                .ControlCollection[toolbarButtonName] != null;
        }

        /// <summary>
        /// Returns everything before the last separator, which is the name of the parent control a
        /// command sits under. If the name contains no separator, LastIndexOf gives -1 and
        /// Substring throws ArgumentOutOfRangeException. For example, a name whose last separator
        /// is at index 8 yields its first 8 characters.
        /// </summary>
        private string _NameWithoutSeparator(string name)
        {
            return name.Substring(0, name.LastIndexOf(UiLabels.Separator));
        }

        /// <summary>
        /// The command is revoked before the button is detached, so the handler is gone even if the
        /// control lookup that follows throws.
        /// </summary>
        private void _RemoveToolbarButton(string toolbarButtonName)
        {
            _actApp.RevokeCommand(toolbarButtonName);
            CommandBarControl commandbarControl = _actApp.Explorer.CommandBarCollection[UiLabels.CommandBarName]
                .ControlCollection[toolbarButtonName];
            _actApp.Explorer.CommandBarCollection[UiLabels.CommandBarName].ControlCollection[_NameWithoutSeparator(toolbarButtonName)].RemoveSubItem(commandbarControl);
        }
        #endregion
        public void OnUnLoad()
        {
        }

        private void OnViewLoaded(object sender, ViewEventArgs e)
        {
            // Only the current view name is upper-cased, so ContactDetailView must be stored
            // upper-case to match. Other views are ignored, and the subscription stays until the
            // detail view loads.
            if (!_actApp.CurrentViewName.ToUpper().Equals(UiLabels.ContactDetailView))
                return;
            if (_toolbarButtonAdded)
            {
                // A later logon hooks this handler again; the button is there, so let go of it.
                _actApp.ViewLoaded -= new ViewEventHandler(OnViewLoaded);
                return;
            }

            // Settings are read from the workgroup's plugin supplemental path; a null result falls
            // back to a default ConfigItem, which then supplies the caption.
            ConfigItem configItem = new ConfigManager(_actApp.ActFramework.SupplementalFileManager.Workgroup.GetTypePath(Act.Framework.SupplementalFiles.SupplementalType.Plugin, true)).LoadConfig();
            if (configItem == null)
                configItem = new ConfigItem();

            _AddToolbarButton(new EventHandler(SetPrimaryContact_Click), configItem.ToolbarCaption, "", UiLabels.CommandPrefix + UiLabels.ToolbarCommandSuffix, UiLabels.ToolbarName, UiLabels.ToolbarIcon);
            _toolbarButtonAdded = true;
            // Unsubscribes after the single add, then refreshes the loaded views so the new button
            // appears in the detail view already on screen.
            _actApp.ViewLoaded -= new ViewEventHandler(OnViewLoaded);
            _actApp.RefreshLoadedViews();
        }

        /// <summary>
        /// Handles the contact-detail button: it makes the single current contact its company's
        /// primary after asking whether sub-records should move to it.
        /// </summary>
        private void SetPrimaryContact_Click(object sender, EventArgs e)
        {
            if (_PrimaryFD == null)
            {
                MessageBox.Show(UiLabels.PrimaryFieldMissing, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                Contact contact = _actApp.ApplicationState.CurrentContact;

                //Sub-records stay by default
                bool moveSubRecords = false;

                //Ask whether to move them too
                if (MessageBox.Show(UiLabels.SetPrimaryQuestion2, UiLabels.PrimaryQuery,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    moveSubRecords = true;
                }

                // Any exception from DoJob, such as a contact with no company name or a date that
                // will not convert, skips the success message and is shown below instead.
                DoJob(contact, moveSubRecords);

                MessageBox.Show(UiLabels.PrimarySetMessage + contact.ToString() + UiLabels.PrimarySetCompany + contact.Company + UiLabels.PrimarySetEnd,
                    UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Bulk version: runs DoJob for every contact in the current list with one answer about
        /// sub-records. Contacts are handled in list order and each one clears the flag on its
        /// company's other contacts. If A and B share a company, A is flagged first, then B is
        /// flagged and A is cleared, leaving B as primary.
        /// </summary>
        private void CommandBarButton_Click(string sender)
        {
            try
            {
                if (_PrimaryFD == null)
                {
                    MessageBox.Show(UiLabels.PrimaryFieldMissing, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                else
                {
                    ContactList contactList = _actApp.ApplicationState.CurrentContactList;
                    //Check to see if there is an active contactlist
                    if (contactList == null || contactList.Count == 0)
                    {
                        MessageBox.Show(UiLabels.NoActiveContacts, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    //Confirm the user wants to proceed
                    if (MessageBox.Show(contactList.Count + UiLabels.SetPrimaryQuestion, UiLabels.PrimaryContactTool, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        //Sub-records stay by default
                        bool moveSubRecords = false;

                        //Ask whether to move them too
                        if (MessageBox.Show(UiLabels.SetPrimaryQuestion1, UiLabels.PrimaryQuery,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            moveSubRecords = true;
                        }

                        //Check each contact and do the job
                        foreach (Contact item in contactList)
                        {
                            // An exception here ends the loop: contacts already processed keep
                            // their changes, the rest are skipped, and the completion message is
                            // not shown.
                            DoJob(item, moveSubRecords);
                        }
                        //Work done, display message
                        MessageBox.Show(UiLabels.SetPrimaryComplete, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Marks the given contact as the company's primary, then updates every contact of that
        /// company. Sub-records are pointed at the company, and also at this contact when
        /// moveSubRecords is true. Other contacts get their flag cleared and, if configured, this
        /// contact's record manager. The linked fields are then copied contact to company, and back
        /// out to every contact.
        /// </summary>
        private void DoJob(Contact contact, bool moveSubRecords)
        {
            Act.Framework.Companies.Company currCompany = null;
            CustomEntityDescriptor[] customEntityDescriptors;
            // Read before any update, so the record manager copied below is the one the primary
            // contact had on entry.
            Guid primaryRecordManagerID = contact.RecordManagerID;
            // Fetched once per call; a null result skips the sub-record step for every contact.
            customEntityDescriptors = _actApp.ActFramework.CustomEntities.GetCustomSubEntities();
            //Grab the company associated w/ the contact
            CompanyList companyList = _actApp.ActFramework.Companies.GetCompaniesByID(new Act.Shared.Collections.SortCriteria[0], new System.Guid[] { contact.CompanyID });

            // A contact with no linked company but a company name is linked to a company found or
            // created under that name. With neither, the exception below stops the job before any
            // change is made.
            if (companyList != null && companyList.Count > 0)
            {
                currCompany = companyList[0];
            }
            else
            {
                if (string.IsNullOrEmpty(contact.Company))
                    throw new Exception(UiLabels.NoCompanyError + contact + UiLabels.NoCompanyError2);
                currCompany = GetCompany(contact.Company);
                contact.SetCompanyLink(currCompany);
                contact.Update();
            }

            // The flag is written once the company is resolved, so a contact without one stays
            // unflagged.
            _PrimaryFD.SetValue(contact, true);
            contact.Update();

            // Reloaded on every call, so in the bulk path the config file is read once per
            // contact.
            ConfigItem configItem = new ConfigManager(_actApp.ActFramework.SupplementalFileManager.Workgroup.GetTypePath(Act.Framework.SupplementalFiles.SupplementalType.Plugin, true)).LoadConfig();
            if (configItem == null)
                configItem = new ConfigItem();

            // The loop includes the primary itself, since it is linked to the company, so its own
            // sub-records are also re-pointed; only the flag and record-manager step skips it.
            foreach (Contact companyContact in currCompany.GetContacts(new Act.Shared.Collections.SortCriteria[0]))
            {
                if (customEntityDescriptors != null)
                {
                    foreach (CustomEntityDescriptor customEntityDescriptor in customEntityDescriptors)
                    {
                        // Exclusion is by the sub-entity type's Name, as it appears in the
                        // configured list.
                        if (!configItem.TablesToExlcude.Contains(customEntityDescriptor.Name)) //For each custom sub entity that's not in the list of tables to exclude
                        {
                            CustomEntityList<CustomSubEntity> customEntityList =
                                _actApp.ActFramework.CustomEntities.GetSubEntityManager<CustomSubEntity>(customEntityDescriptor).
                                GetCustomSubEntities(companyContact, new Act.Shared.Collections.SortCriteria[0]);

                            if (customEntityList != null)
                            {
                                foreach (CustomSubEntity subEntity in customEntityList)
                                {
                                    try
                                    {
                                        // With moveSubRecords, the sub-record's contacts are set
                                        // to the primary alone; in every case its companies are
                                        // set to this company alone. A failure on one sub-record
                                        // is swallowed and the loop goes on.
                                        if (moveSubRecords)
                                        {
                                            subEntity.SetContacts(_actApp.ActFramework.Contacts.GetContactAsContactList(contact));
                                            subEntity.Update();
                                        }
                                        subEntity.SetCompanies(_actApp.ActFramework.Companies.GetCompanyAsCompanyList(currCompany));
                                        subEntity.Update();
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                if (contact.ID != companyContact.ID) //Clear the primary flag if it's not the primary contact
                {
                    _PrimaryFD.SetValue(companyContact, false);
                    companyContact.Update();
                    // Runs once for each non-primary contact, so the company's record manager is
                    // set again each time. Nothing is copied when the primary's manager ID matches
                    // no user, and each of the two updates fails silently on its own.
                    if (configItem.CopyRecordManager == true)
                    {
                        UserList allUsers = _actApp.ActFramework.Users.Users;
                        User primaryRecordManager = allUsers.FirstOrDefault(x => x.ID == primaryRecordManagerID);
                        if (primaryRecordManager != null)
                        {
                            try
                            {
                                currCompany.SetRecordManager(primaryRecordManager);  //Sets the primary record manager on the company
                                currCompany.Update();
                            }
                            catch { }
                            try
                            {
                                companyContact.SetRecordManager(primaryRecordManager);  //Sets the primary record manager on the linked contact
                                companyContact.Update();
                            }
                            catch { }
                        }
                    }
                }
            }

            List<LinkedFieldObject> fieldMapList = new List<LinkedFieldObject>();
            // The database's contact-company linked field pairs. Each pair's display names are
            // resolved to descriptors here, and both must resolve, because the copy loops below
            // call the descriptors directly.
            CompanyContactMapItem[] companyContactMapItems = (CompanyContactMapItem[])_actApp.ActFramework.Contacts.GetLinkedCompanyContactFieldsMap();
            foreach (CompanyContactMapItem Item in companyContactMapItems)
            {
                LinkedFieldObject temp = new LinkedFieldObject();
                temp.ContactFieldName = Item.ContactFieldName;
                temp.ContactFD = FindContactFieldDescriptor(temp.ContactFieldName);
                temp.CompanyFieldName = Item.CompanyFieldName;
                temp.CompanyFD = FindCompanyFieldDescriptor(temp.CompanyFieldName);
                fieldMapList.Add(temp);
            }

            //Copy the primary contact's linked fields to the company
            for (int i = 0; i < fieldMapList.Count; i++)
            {
                // Values pass through strings: GetValueAsString gives "" for null, and
                // SetFieldValue turns "" back into null for decimal, date, number and yes/no
                // fields. The history object holds the field name and its old and new text, and
                // the company is saved after each field.
                FieldHistory fh = new FieldHistory();
                LinkedFieldObject currField = fieldMapList[i];
                object originalValue = currField.CompanyFD.GetValue(currCompany);
                if (originalValue == null)
                {
                    originalValue = "";
                }

                fh.FieldName = currField.CompanyFieldName;
                fh.NewValue = GetValueAsString(currField.ContactFD, contact);
                fh.OriginalValue = originalValue.ToString();
                SetFieldValue(fh.NewValue, currField.CompanyFD, currCompany);
                currCompany.Update();
            }

            //Copy the company's linked fields to each of its contacts
            foreach (Contact linkedContact in currCompany.GetContacts(new Act.Shared.Collections.SortCriteria[0]))
            {
                // Runs after every company field is set, so each contact receives the primary's
                // values as stored on the company. For example, a decimal left empty on the
                // primary clears that field on every contact.
                for (int j = 0; j < fieldMapList.Count; j++)
                {
                    FieldHistory fhc = new FieldHistory();
                    LinkedFieldObject currLink = fieldMapList[j];
                    fhc.FieldName = currLink.CompanyFieldName;
                    fhc.NewValue = GetValueAsString(currLink.CompanyFD, currCompany);
                    SetFieldValue(fhc.NewValue, currLink.ContactFD, linkedContact);
                    linkedContact.Update();
                }
            }
        }

        /// <summary>
        /// Writes text into a field, converting it to the field's type. The text is trimmed first,
        /// and an empty string becomes null for decimal, date, number and yes/no fields. Field
        /// types not listed in the switch are left unchanged.
        /// </summary>
        private void SetFieldValue(string value, MutableEntityFieldDescriptor fieldDescriptor, Entity entity)
        {
            // value must not be null, since Trim runs before any check; GetValueAsString never
            // returns null, so DoJob's calls meet this.
            value = value.Trim();
            FieldDataType fieldType = fieldDescriptor.ACTFieldType;

            switch (fieldType)
            {
                case FieldDataType.Currency:
                case FieldDataType.Decimal:
                    // Convert.ToDecimal reads the text with the current culture's separators, and
                    // text that will not convert throws FormatException out through DoJob.
                    decimal? decimalValue;
                    if (string.IsNullOrEmpty(value))
                        decimalValue = null;
                    else
                        decimalValue = Convert.ToDecimal(value);
                    fieldDescriptor.SetValue(entity, decimalValue);
                    break;

                case FieldDataType.Character:
                case FieldDataType.Email:
                case FieldDataType.InitialCaps:
                case FieldDataType.Lowercase:
                case FieldDataType.Memo:
                case FieldDataType.Phone:
                case FieldDataType.Uppercase:
                case FieldDataType.URL:
                    fieldDescriptor.SetValue(entity, value);
                    break;

                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.Time:
                case FieldDataType.AnnualEvent:
                    // Same pattern for dates: an unparseable value throws and is not caught here.
                    DateTime? dateValue;
                    if (string.IsNullOrEmpty(value))
                        dateValue = null;
                    else
                        dateValue = Convert.ToDateTime(value);
                    fieldDescriptor.SetValue(entity, dateValue);
                    break;

                case FieldDataType.Number:
                    // Only the number case catches errors. "12.5" fails Convert.ToInt32, the
                    // exception is swallowed, and the field keeps its old value; an out-of-range
                    // value is handled the same way.
                    try
                    {
                        int? intValue;
                        if (string.IsNullOrEmpty(value))
                            intValue = null;
                        else
                            intValue = Convert.ToInt32(value);
                        fieldDescriptor.SetValue(entity, intValue);
                    }
                    catch { }
                    break;

                case FieldDataType.YesNo:
                    // Empty text gives null. The first two true values are compared against the
                    // upper-cased text and the third against the text as is; any other text, such
                    // as "maybe", sets false.
                    if (string.IsNullOrEmpty(value))
                        fieldDescriptor.SetValue(entity, null);
                    else if (value.ToUpper().Equals(UiLabels.TrueValue1)
                        || value.ToUpper().Equals(UiLabels.TrueValue2)
                        || value.Equals(UiLabels.TrueValue3))
                        fieldDescriptor.SetValue(entity, true);
                    else
                        fieldDescriptor.SetValue(entity, false);
                    break;
            }
        }

        /// <summary>
        /// Reads a field as text, giving "" for null, so callers always get a non-null string.
        /// </summary>
        private string GetValueAsString(MutableEntityFieldDescriptor fieldDescriptor, Entity entity)
        {
            object value = fieldDescriptor.GetValue(entity);
            if (value != null)
                return value.ToString();
            return "";
        }

        /// <summary>
        /// Returns the first company field whose display name matches, ignoring case, or null if
        /// none does. It fetches all descriptors on every call, so DoJob fetches them once per map
        /// entry.
        /// </summary>
        private MutableEntityFieldDescriptor FindCompanyFieldDescriptor(string displayName)
        {
            CompanyFieldDescriptor[] companyFieldDescriptors = _actApp.ActFramework.Companies.GetCompanyFieldDescriptors();
            int i = 0;
            while (i < companyFieldDescriptors.Length)
            {
                if (companyFieldDescriptors[i].DisplayName.ToLower() == displayName.ToLower())
                {
                    return companyFieldDescriptors[i];
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Contact-side twin of FindCompanyFieldDescriptor, also used to locate the primary field
        /// by its display name.
        /// </summary>
        private ContactFieldDescriptor FindContactFieldDescriptor(string displayName)
        {
            ContactFieldDescriptor[] contactFieldDescriptors = _actApp.ActFramework.Contacts.GetContactFieldDescriptors();
            int i = 0;
            while (i < contactFieldDescriptors.Length)
            {
                if (contactFieldDescriptors[i].DisplayName.ToLower() == displayName.ToLower())
                {
                    return contactFieldDescriptors[i];
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Finds a company whose name field equals newname and returns the first result in the
        /// order the lookup gives. With no match, it creates and saves a company with that name.
        /// </summary>
        private Company GetCompany(string newname)
        {
            Company temp = null;
            List<Criteria> criteria = new List<Criteria>();
            CriteriaColumn criteriaColumn = (CriteriaColumn)_actApp.ActFramework.Lookups.GetCriteriaColumn(_actApp.ActFramework.Companies.GetCompanyFieldDescriptor(UiLabels.CompanyListName, true));
            criteria.Add(new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, criteriaColumn, Act.Framework.Lookups.OperatorEnum.Equal, newname));
            // When several companies share the name, only the first is used.
            var result = _actApp.ActFramework.Lookups.LookupCompaniesReplace(criteria.ToArray()).GetCompanies(new Act.Shared.Collections.SortCriteria[0]);
            if (result != null && result.Count > 0)
            {
                temp = result[0];
            }
            else
            {
                temp = _actApp.ActFramework.Companies.CreateCompany();
                temp.Name = newname;
                temp.Update();
            }

            return temp;
        }

        /// <summary>
        /// Finds every contact whose primary field is true, makes that list the current lookup and
        /// shows it in the contact list view.
        /// </summary>
        private void ShowPrimaryContacts_ButtonClick(string sender)
        {
            if (_PrimaryFD == null)
            {
                MessageBox.Show(UiLabels.PrimaryFieldMissing, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ContactList contactList = _actApp.ActFramework.Contacts.GetContacts(new Act.Shared.Collections.SortCriteria[0],
                new IFilterCriteria[] { new ComparisonFilterCriteria(_PrimaryFD, ComparisonFilterCriteria.Operation.Equals, true) });
            _actApp.UILookupManager.LookupContacts(contactList);
            _actApp.UIContactManager.ShowListView();
        }

        /// <summary>
        /// Sets _PrimaryFD, creating the field if it is missing and an administrator agrees. When a
        /// non-administrator is warned or the prompt is declined, the method returns early and
        /// _PrimaryFD stays null, so the actions then report the missing field.
        /// </summary>
        private void EnsurePrimaryField()
        {
            try
            {
                _PrimaryFD = FindContactFieldDescriptor(Common.PrimaryField);  //Check to see if the field exists
                if (_PrimaryFD != null)
                    return;

                if (_actApp.ActFramework.CurrentUser.Role.RoleID != _actApp.ActFramework.Roles.Role_Administrator.RoleID)
                {
                    MessageBox.Show(UiLabels.PrimaryFieldMissingWarning, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (MessageBox.Show(UiLabels.CreatePrimaryFieldQuestion, UiLabels.PrimaryContactTool, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;

                // The schema change runs with the database locked; if anything in this block
                // throws, the unlock after the catch still runs, with its own errors swallowed.
                _actApp.ActFramework.Database.LockDatabase(DatabaseLockReason.SchemaChange);
                // Length 0 adds no length attribute. CreateField reports its own success or
                // failure and does not throw, so a failed creation shows up only as a null result
                // in the lookup at the end.
                CreateField(Common.PrimaryField, FieldDataType.YesNo, 0, true);  //If not, create it
                _actApp.ActFramework.Database.UnlockDatabase();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            try
            {
                _actApp.ActFramework.Database.UnlockDatabase();
            }
            catch { }
            // Reached after a creation attempt or an error, not after the early returns, and
            // leaves _PrimaryFD null when the field still does not exist.
            _PrimaryFD = FindContactFieldDescriptor(Common.PrimaryField);
        }

        /// <summary>
        /// Opens the company-update form modally after the same primary-field check as the other
        /// actions, passing the host application through the form's _actApp field.
        /// </summary>
        private void UpdateCompany_ClickVoid(string sender)
        {
            if (_PrimaryFD == null)
            {
                MessageBox.Show(UiLabels.PrimaryFieldMissing, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            UpdateCompanyForm subForm = new UpdateCompanyForm();
            subForm._actApp = _actApp;
            subForm.ShowDialog();
        }

        public PCTMainClass()
        {
        }

        /// <summary>
        /// Saves a new contact field of the given type, setting a length attribute only when
        /// pLength is positive. Success and failure are both reported in a message box, and no
        /// exception leaves the method.
        /// </summary>
        public void CreateField(string pDisplayName, Act.Framework.Database.FieldDataType pFieldsDataType, int pLength, bool pIndex = false)
        {
            try
            {
                FieldDescriptor pNewFieldDescriptor = new FieldDescriptor(pDisplayName, RecordType.Contact, pFieldsDataType);

                if (pLength > 0)
                {
                    pNewFieldDescriptor.Attributes[FieldProperty.Length] = new LengthAttribute(pLength);
                }

                _actApp.ActFramework.Fields.Save(pNewFieldDescriptor);

                MessageBox.Show(UiLabels.AddedFieldToDB, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            catch (Exception ex)
            {
                MessageBox.Show(UiLabels.CreateField + " " + pDisplayName + UiLabels.Failed + ex.Message, UiLabels.PrimaryContactTool, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
