using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Framework.Users;
using Act.UI;
using PrimaryContactTool.ActPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrimaryContactTool.Tests
{
    /// <summary>
    /// The plug-in loaded into the host's stand-in, with a workgroup folder of its own and, unless
    /// told otherwise, the Primary field.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Each Host gets its own folder under the temp path, so tests never share workgroup files.
        /// Dispose deletes it with everything inside.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pct-" + Guid.NewGuid());
        public readonly ActApplication App;
        public readonly PCTMainClass Plugin;

        public Host(bool primaryField = true)
        {
            App = new ActApplication(Folder);
            Plugin = (PCTMainClass)App.LoadPlugin(typeof(PCTMainClass).Assembly);
            // Passing false leaves the database without the Primary field, which the missing-field
            // test needs.
            if (primaryField)
                AddField(RecordType.Contact, Common.PrimaryField, FieldDataType.YesNo);
        }

        public User User(Act.Framework.Roles.Role role)
        {
            // Every user gets the same name. Only the role differs between tests.
            User user = new User("User", role);
            App.ActFramework.Users.Users.Add(user);
            return user;
        }

        public object Call(string method, params object[] args)
        {
            try
            {
                // The name must match exactly one method, public or not. Overloads would make
                // GetMethod ambiguous, and a wrong name leaves it null.
                return typeof(PCTMainClass).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Plugin, args);
            }
            catch (TargetInvocationException e)
            {
                // The plug-in's own exception is rethrown rather than the reflection wrapper. That
                // way Assert.Throws can match types such as LicenseException.
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Logs a manager or administrator on, then runs what _CreateMenuBar runs for them when the
        /// licence is activated.
        /// </summary>
        public void LogOnLicensed(User user)
        {
            App.LogOn(user);
            // The buttons, the view hook and the field check run in the same order as
            // _CreateMenuBar's licensed branch.
            Call("_CreateToolbarButton", UiLabels.SettingsCommandName, UiLabels.Settings, null, false, Handler("Settings_ButtonClick"), 0);
            // The hook is added on every call. The detail-view test relies on the handler removing
            // itself once its button exists.
            App.ViewLoaded += (ViewEventHandler)Delegate.CreateDelegate(typeof(ViewEventHandler), Plugin, "OnViewLoaded");
            // The tests expect the find command at position 3 of the Tools menu, after the menu's
            // three existing items.
            Call("_CreateToolbarButton", UiLabels.FindPrimaryCommandName, UiLabels.ShowPrimaryContacts, null, false, Handler("ShowPrimaryContacts_ButtonClick"), 3);
            Call("_CreateToolbarButton", UiLabels.SetPrimaryCommandName, UiLabels.SetPrimary, null, false, Handler("CommandBarButton_Click"), 0);
            // This runs last, so any box about the missing field appears after the commands exist.
            Call("EnsurePrimaryField");
        }

        private CommandHandler Handler(string method)
        {
            return (CommandHandler)Delegate.CreateDelegate(typeof(CommandHandler), Plugin, method);
        }

        public void AddField(RecordType recordType, string name, FieldDataType type)
        {
            // Saving a field is a schema change and needs the lock. The missing-field test asserts
            // the database ends unlocked.
            App.ActFramework.Database.LockDatabase(DatabaseLockReason.SchemaChange);
            App.ActFramework.Fields.Save(new FieldDescriptor(name, recordType, type));
            App.ActFramework.Database.UnlockDatabase();
        }

        public Company Company(string name)
        {
            Company company = App.ActFramework.Companies.CreateCompany();
            company.Name = name;
            company.Update();
            return company;
        }

        /// <summary>A contact linked to the company, or with only a company name when company is null.</summary>
        public Contact Contact(string name, Company company, string companyName = null)
        {
            Contact contact = App.ActFramework.Contacts.CreateContact();
            contact.FullName = name;
            // The company name is stored even when a company is linked. It is null unless given.
            contact.Company = companyName;
            if (company != null)
                contact.SetCompanyLink(company);
            contact.Update();
            return contact;
        }

        public object Value(Entity entity, string field)
        {
            return Field(entity, field).GetValue(entity);
        }

        public void SetValue(Entity entity, string field, object value)
        {
            Field(entity, field).SetValue(entity, value);
        }

        private MutableEntityFieldDescriptor Field(Entity entity, string field)
        {
            // Any entity that is not a Contact is looked up among the company fields.
            IEnumerable<MutableEntityFieldDescriptor> fields = entity is Contact
                ? (IEnumerable<MutableEntityFieldDescriptor>)App.ActFramework.Contacts.GetContactFieldDescriptors()
                : App.ActFramework.Companies.GetCompanyFieldDescriptors();
            // This throws InvalidOperationException when no field has that display name, for
            // example on a Host built without the Primary field.
            return fields.First(f => f.DisplayName == field);
        }

        public void Dispose()
        {
            // The folder may never have been created, because only some tests create it.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Answers the message boxes that the code under test shows, from a WinForms timer on the test's
    /// thread, clicking the given buttons in turn (OK once they run out), and keeps their texts.
    /// </summary>
    internal sealed class Boxes : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Queue<string> answers;
        /// <summary>
        /// A WinForms timer ticks on the test's own thread. It fires only while a message box's
        /// modal loop is pumping messages, every 50 ms.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };

        public Boxes(params string[] answers)
        {
            this.answers = new Queue<string>(answers);
            timer.Tick += Answer;
            timer.Start();
        }

        private void Answer(object sender, EventArgs e)
        {
            // The list is copied first because clicking a button closes its form and changes
            // OpenForms during the loop.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
            {
                // The text is kept before the click so tests can check the order of messages.
                Texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                string answer = answers.Count > 0 ? answers.Dequeue() : "OK";
                // Mnemonic ampersands are stripped, so "&Yes" matches "Yes". First throws if no
                // button has the answer's text.
                box.Controls.OfType<Button>().First(button => button.Text.Replace("&", "") == answer).PerformClick();
            }
        }

        public void Dispose()
        {
            // Answers still queued are dropped.
            timer.Dispose();
        }
    }
}
