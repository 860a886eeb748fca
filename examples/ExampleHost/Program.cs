// A short example that plays the CRM host: it loads the plug-in into the host's stand-in, logs an
// administrator on, loads the contact detail view, prints the commands that the plug-in added, and
// logs off. The licence server's stand-in refuses every licence, so no command is added.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Act.Framework.Users;
using Act.UI;

namespace ExampleHost
{
    internal static class Program
    {
        private static void Main()
        {
            ActApplication app = new ActApplication(Path.Combine(Path.GetTempPath(), "PrimaryContactTool-workgroup"));
            User admin = new User("Administrator", app.ActFramework.Roles.Role_Administrator);
            app.ActFramework.Users.Users.Add(admin);

            app.LoadPlugin(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrimaryContactTool.dll")));
            app.LogOn(admin);
            app.LoadView(ActApplication.ContactDetailView);

            Console.WriteLine("Commands the plug-in added: " + (app.Commands.Any() ? string.Join(", ", app.Commands) : "none"));
            Console.WriteLine("Tools menu: " + string.Join(", ", app.Explorer.CommandBarCollection[ActApplication.MenuBarName]
                .ControlCollection[ActApplication.ToolsMenu].SubItems.Select(c => c.Caption)));
            Console.WriteLine("Contact detail toolbar buttons: " + app.Explorer.CommandBarCollection[ActApplication.ContactDetailToolbar].ControlCollection.Count);
            app.LogOff();
        }
    }
}
