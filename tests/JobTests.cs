using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.SupplementalFiles;
using Act.Framework.Users;
using Act.UI;
using Act.UI.Core;
using Norreren.Util.LinkedContactUpdater;
using Norreren.Util.LinkedContactUpdater.Config;
using PrimaryContactTool.ActPlugin;
using Xunit;

namespace PrimaryContactTool.Tests
{
    /// <summary>
    /// One test a job. The licence server refuses every licence, so the licensed jobs begin behind
    /// the check, where Host.LogOnLicensed puts them.
    /// </summary>
    public class JobTests
    {
        private static ControlCollection ToolsMenu(Host host)
        {
            return host.App.Explorer.CommandBarCollection[UiLabels.CommandBarName].ControlCollection[ActApplication.ToolsMenu].SubItems;
        }

        private static ConfigManager Settings(Host host)
        {
            // Settings are read from and written to the workgroup's plug-in folder, so the test
            // and the plug-in see the same file.
            return new ConfigManager(host.App.ActFramework.SupplementalFileManager.Workgroup.GetTypePath(SupplementalType.Plugin, true));
        }

        [Fact]
        public void LogonWithTheLicenceRefusedAddsNoCommandAndTheLicensedBranchAddsThree()
        {
            using (Host host = new Host())
            {
                User admin = host.User(host.App.ActFramework.Roles.Role_Administrator);

                host.App.LogOn(admin);
                // With the licence refused, logon registers no command and leaves the Tools menu
                // at its three items.
                Assert.Empty(host.App.Commands);
                Assert.Equal(3, ToolsMenu(host).Count);

                host.LogOnLicensed(admin);
                // Registration order is not part of the contract, so both sides are sorted.
                Assert.Equal(new[] { UiLabels.FindPrimaryCommandName, UiLabels.SetPrimaryCommandName, UiLabels.SettingsCommandName }.OrderBy(c => c),
                    host.App.Commands.OrderBy(c => c));
                Assert.Equal(UiLabels.FindPrimaryCommandName, ToolsMenu(host)[3].Command);
            }
        }

        [Fact]
        public void CommandsGoOnLogoffAndOnceOnLicenceDeletion()
        {
            using (Host host = new Host())
            {
                User admin = host.User(host.App.ActFramework.Roles.Role_Administrator);
                host.LogOnLicensed(admin);
                host.App.LogOff();
                Assert.Empty(host.App.Commands);
                Assert.Equal(3, ToolsMenu(host).Count);

                host.LogOnLicensed(admin);
                QLicenseManager manager = QLicenseManager.GetInstance;
                // The event's private backing field is read to count subscribers. Single proves a
                // second licensed logon did not subscribe the plug-in twice.
                Delegate handlers = (Delegate)typeof(QLicenseManager).GetField("LicenseDeleted", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
                Assert.Single(handlers.GetInvocationList(), d => d.Target == host.Plugin);

                // CreateDirectory makes the Host folder if it is missing and returns it if it
                // exists.
                string licence = Path.Combine(Directory.CreateDirectory(host.Folder).FullName, "test.lic");
                File.WriteAllText(licence, "key");
                manager.Initialize(licence);
                // Deleting the licence file after Initialize is what raises LicenseDeleted. The
                // commands are then removed off the test's thread, so the loop polls every 50 ms
                // for up to 10 s.
                File.Delete(licence);
                Stopwatch waited = Stopwatch.StartNew();
                while (host.App.Commands.Any() && waited.ElapsedMilliseconds < 10000)
                    Thread.Sleep(50);
                Assert.Empty(host.App.Commands);
                // Removal takes only the plug-in's own item and leaves the three built-in ones.
                Assert.Equal(3, ToolsMenu(host).Count);
            }
        }

        [Fact]
        public void MissingPrimaryFieldIsCreatedForAnAgreeingAdministratorAndOnlyWarnsAManager()
        {
            // "Yes" answers the creation question. The confirmation box that follows gets the
            // default OK.
            using (Host host = new Host(false))
            using (Boxes boxes = new Boxes("Yes"))
            {
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Administrator));
                // Exactly one contact field exists, so the field was created once and nothing else
                // was added.
                ContactFieldDescriptor field = Assert.Single(host.App.ActFramework.Contacts.GetContactFieldDescriptors());
                Assert.Equal(Common.PrimaryField, field.DisplayName);
                Assert.Equal(FieldDataType.YesNo, field.ACTFieldType);
                Assert.False(host.App.ActFramework.Database.IsLocked);
                Assert.Equal(new[] { UiLabels.CreatePrimaryFieldQuestion, UiLabels.AddedFieldToDB }, boxes.Texts);
            }
            using (Host host = new Host(false))
            using (Boxes boxes = new Boxes())
            {
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Manager));
                // A manager gets a warning at logon and again when running the command, and the
                // field is never created.
                host.App.RunCommand(UiLabels.FindPrimaryCommandName);
                Assert.Empty(host.App.ActFramework.Contacts.GetContactFieldDescriptors());
                Assert.Equal(new[] { UiLabels.PrimaryFieldMissingWarning, UiLabels.PrimaryFieldMissing }, boxes.Texts);
            }
        }

        [Fact]
        public void SettingsListTheSavedExclusionsAndOkSavesWhatDoJobThenFollows()
        {
            using (Host host = new Host())
            {
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Administrator));
                // The settings command itself stops at the refused licence.
                Assert.Throws<LicenseException>(() => host.App.RunCommand(UiLabels.SettingsCommandName));
                CustomEntityDescriptor visits = host.App.ActFramework.CustomEntities.CreateSubEntity("Visits");
                CustomEntityDescriptor orders = host.App.ActFramework.CustomEntities.CreateSubEntity("Orders");
                ConfigItem saved = new ConfigItem();
                saved.TablesToExlcude.Add("Orders");
                Settings(host).SaveConfig(saved);

                // The form is made behind ValidateLicense, which the refused licence fails.
                SettingsForm form = (SettingsForm)FormatterServices.GetUninitializedObject(typeof(SettingsForm));
                // GetUninitializedObject runs no constructor and no field initialisers. The base
                // Form constructor and InitializeComponent are called by hand so the controls
                // exist.
                typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(form, null);
                typeof(SettingsForm).GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                Func<string, object> control = name => typeof(SettingsForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                form.Show();
                CheckedListBox tables = (CheckedListBox)control("chkEntities");
                // Items come out sorted by name, even though Visits was created before Orders.
                Assert.Equal(new object[] { "Orders", "Visits" }, tables.Items.Cast<object>());
                Assert.Equal(new object[] { "Orders" }, tables.CheckedItems.Cast<object>());

                // Index 0 is Orders and index 1 is Visits, so this swaps which table is excluded.
                tables.SetItemChecked(0, false);
                tables.SetItemChecked(1, true);
                ((CheckBox)control("chkCopyRecord")).Checked = true;
                ((TextBox)control("txtCaption")).Text = "Make primary";
                ((Button)control("btnOK")).PerformClick();
                // OK hides the form after saving.
                Assert.False(form.Visible);
                ConfigItem config = Settings(host).LoadConfig();
                Assert.Equal(new object[] { "Visits" }, config.TablesToExlcude.Cast<object>());
                Assert.True(config.CopyRecordManager);
                Assert.Equal("Make primary", config.ToolbarCaption);

                User manager = host.User(host.App.ActFramework.Roles.Role_Manager);
                Company acme = host.Company("Acme");
                Contact primary = host.Contact("Pia", acme);
                Contact other = host.Contact("Ole", acme);
                primary.SetRecordManager(manager);
                CustomSubEntity order = orders.CreateRecord();
                CustomSubEntity visit = visits.CreateRecord();
                foreach (CustomSubEntity record in new[] { order, visit })
                {
                    record.SetContacts(new ContactList { other });
                    record.Update();
                }
                // Orders is no longer excluded, so its record moves to the primary contact. The
                // excluded Visits record keeps its contact and gains no company. CopyRecordManager
                // copies the primary's record manager to the other contact and to the company.
                host.Call("DoJob", primary, true);
                Assert.Equal(new[] { primary }, order.Contacts);
                Assert.Equal(new[] { other }, visit.Contacts);
                Assert.Empty(visit.Companies);
                Assert.Equal(manager.ID, other.RecordManagerID);
                Assert.Equal(manager.ID, acme.RecordManagerID);
            }
        }

        [Fact]
        public void FindPrimaryShowsOnlyFlaggedContactsInTheListView()
        {
            using (Host host = new Host())
            {
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Administrator));
                Company acme = host.Company("Acme");
                Contact flagged = host.Contact("Pia", acme);
                host.SetValue(flagged, Common.PrimaryField, true);
                host.SetValue(host.Contact("Ole", acme), Common.PrimaryField, false);
                host.Contact("Ida", acme);

                host.App.RunCommand(UiLabels.FindPrimaryCommandName);
                // Only true counts. Contacts set to false or never set stay out of the list.
                Assert.Equal(new[] { flagged }, host.App.ApplicationState.CurrentContactList);
                Assert.Equal(ActApplication.ContactListView, host.App.CurrentViewName);
            }
        }

        [Fact]
        public void SetPrimaryOnALookupLeavesOnePrimaryACompanyAndWarnsOnAnEmptyOne()
        {
            using (Host host = new Host())
            {
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Administrator));
                Company acme = host.Company("Acme");
                Contact first = host.Contact("Pia", acme);
                Contact last = host.Contact("Ole", acme);
                Contact beta = host.Contact("Bo", host.Company("Beta"));
                // Acme has two contacts in the lookup and Beta has one. The two queued answers
                // steer the questions shown on the way.
                host.App.UILookupManager.LookupContacts(new ContactList { first, last, beta });
                using (Boxes boxes = new Boxes("Yes", "No"))
                {
                    host.App.RunCommand(UiLabels.SetPrimaryCommandName);
                    Assert.Equal(UiLabels.SetPrimaryComplete, boxes.Texts.Last());
                }
                // The later Acme contact ends as the single primary, and Beta's only contact is
                // primary too.
                Assert.Equal(new object[] { false, true, true }, new[] { first, last, beta }.Select(c => host.Value(c, Common.PrimaryField)));

                // An empty lookup shows only the no-contacts message.
                host.App.UILookupManager.LookupContacts(new ContactList());
                using (Boxes boxes = new Boxes())
                {
                    host.App.RunCommand(UiLabels.SetPrimaryCommandName);
                    Assert.Equal(new[] { UiLabels.NoActiveContacts }, boxes.Texts);
                }
            }
        }

        [Fact]
        public void FirstContactDetailViewAddsTheSavedCaptionOnceAndItsClickSetsTheContact()
        {
            using (Host host = new Host())
            {
                // The caption is saved before logon, so the toolbar button picks it up.
                Settings(host).SaveConfig(new ConfigItem { ToolbarCaption = "Make primary" });
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Manager));
                ControlCollection toolbar = host.App.Explorer.CommandBarCollection[UiLabels.ToolbarName].ControlCollection;
                host.App.LoadView(ActApplication.ContactListView);
                // A list view adds no button. Loading the detail view twice must still leave one.
                Assert.Empty(toolbar);
                host.App.LoadView(ActApplication.ContactDetailView);
                host.App.LoadView(ActApplication.ContactDetailView);
                CommandBarButton button = (CommandBarButton)Assert.Single(toolbar);
                Assert.Equal("Make primary", button.Caption);

                Contact contact = host.Contact("Pia", host.Company("Acme"));
                host.App.ApplicationState.CurrentContact = contact;
                using (Boxes boxes = new Boxes("No"))
                {
                    button.PerformClick();
                    // The message is assembled from label pieces around the contact's name and
                    // company name.
                    Assert.Equal(UiLabels.PrimarySetMessage + "Pia" + UiLabels.PrimarySetCompany + "Acme" + UiLabels.PrimarySetEnd, boxes.Texts.Last());
                }
                Assert.Equal(true, host.Value(contact, Common.PrimaryField));

                // A later logon hooks the view again; with the button there the hook lets go.
                host.App.LogOff();
                host.LogOnLicensed(host.User(host.App.ActFramework.Roles.Role_Manager));
                host.App.LoadView(ActApplication.ContactDetailView);
                Assert.Single(toolbar);
                // The handler has unsubscribed, so the event's backing field is empty again.
                Assert.Null(typeof(ActApplication).GetField("ViewLoaded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.App));
            }
        }
    }
}
