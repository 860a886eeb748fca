// Stand-in for the CRM host's user interface (Act.UI and Act.UI.Core), which can't be had here: the
// application a plug-in is handed, its command bars and its commands, with only the members that the
// plug-in calls, and the host's part that a short example and the tests need (load a plug-in, log a
// user on and off, load a view, run a command, click a button). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Users;
using Act.UI.Core;

namespace Act.UI
{
    public interface IPlugin
    {
        void OnLoad(ActApplication actApplication);
        void OnUnLoad();
    }

    public delegate void CommandHandler(string command);

    public delegate void ViewEventHandler(object sender, ViewEventArgs e);

    public class ViewEventArgs : EventArgs
    {
    }

    public enum RegisterType { View }

    public class ActApplication
    {
        public const string MenuBarName = "Connected Menus";
        public const string ToolsMenu = "menu/tools";
        public const string ContactDetailToolbar = "Contact Detail Toolbar";
        public const string ContactDetailView = "Contact Detail View";
        public const string ContactListView = "Contact List View";

        private readonly Dictionary<string, CommandHandler> commands = new Dictionary<string, CommandHandler>();

        /// <summary>The host's data lives in memory; supplemental files go under workgroupFolder.</summary>
        public ActApplication(string workgroupFolder)
        {
            Instance = this;
            ActFramework = new ActFramework(workgroupFolder);
            UILookupManager = new UILookupManager(this);
            UIContactManager = new UIContactManager(this);

            CommandBarControl tools = new CommandBarControl("Tools", ToolsMenu);
            foreach (string item in new[] { "Spelling", "Scheduling", "Options" })
                tools.AddSubItem(new CommandBarControl(item, ToolsMenu + "/" + item.ToLower()));
            CommandBar menus = new CommandBar(MenuBarName);
            menus.ControlCollection.Add(tools);
            Explorer.CommandBarCollection.Add(menus);
            Explorer.CommandBarCollection.Add(new CommandBar(ContactDetailToolbar));
        }

        public static ActApplication Instance { get; private set; }

        public event EventHandler AfterLogon;
        public event EventHandler BeforeLogoff;
        public event ViewEventHandler ViewLoaded;

        public ActFramework ActFramework { get; }
        public Explorer Explorer { get; } = new Explorer();
        public ApplicationState ApplicationState { get; } = new ApplicationState();
        public UILookupManager UILookupManager { get; }
        public UIContactManager UIContactManager { get; }
        public string CurrentViewName { get; private set; } = "";
        public IEnumerable<string> Commands { get { return commands.Keys; } }

        public void RegisterCommand(string command, CommandHandler handler, RegisterType type)
        {
            commands[command] = handler;
        }

        public void RevokeCommand(string command)
        {
            commands.Remove(command);
        }

        public void RefreshLoadedViews()
        {
        }

        /// <summary>Creates the assembly's plug-in and hands it this application.</summary>
        public IPlugin LoadPlugin(Assembly assembly)
        {
            Type type = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
            plugin.OnLoad(this);
            return plugin;
        }

        public void LogOn(User user)
        {
            ActFramework.CurrentUser = user;
            AfterLogon?.Invoke(this, EventArgs.Empty);
        }

        public void LogOff()
        {
            BeforeLogoff?.Invoke(this, EventArgs.Empty);
            ActFramework.CurrentUser = null;
        }

        public void LoadView(string viewName)
        {
            CurrentViewName = viewName;
            ViewLoaded?.Invoke(this, new ViewEventArgs());
        }

        /// <summary>Runs a registered command, as a click on its menu item does; false when none is.</summary>
        public bool RunCommand(string command)
        {
            CommandHandler handler;
            if (!commands.TryGetValue(command, out handler))
                return false;
            handler(command);
            return true;
        }
    }

    public class Explorer
    {
        public CommandBarCollection CommandBarCollection { get; } = new CommandBarCollection();
    }

    public class ApplicationState
    {
        public Contact CurrentContact { get; set; }
        public ContactList CurrentContactList { get; set; }
    }

    public class UILookupManager
    {
        private readonly ActApplication app;

        internal UILookupManager(ActApplication app)
        {
            this.app = app;
        }

        public void LookupContacts(ContactList contacts)
        {
            app.ApplicationState.CurrentContactList = contacts;
        }
    }

    public class UIContactManager
    {
        private readonly ActApplication app;

        internal UIContactManager(ActApplication app)
        {
            this.app = app;
        }

        public void ShowListView()
        {
            app.LoadView(ActApplication.ContactListView);
        }
    }
}

namespace Act.UI.Core
{
    public class CommandBarControl
    {
        public enum ItemDisplayStyle { ImageAndText }

        public CommandBarControl(string caption, string command)
        {
            Caption = caption;
            Command = command;
        }

        public string Caption { get; }
        public string Command { get; }
        public ItemDisplayStyle DisplayStyle { get; set; }
        public Icon Icon { get; set; }
        public bool HasSeparator { get; set; }
        public bool IsVisible { get; set; }
        public ControlCollection SubItems { get; } = new ControlCollection();

        public void AddSubItem(CommandBarControl item)
        {
            SubItems.Add(item);
        }

        public void AddSubItem(CommandBarControl item, int position)
        {
            SubItems.Insert(position, item);
        }

        public void RemoveSubItem(CommandBarControl item)
        {
            SubItems.Remove(item);
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        private readonly EventHandler click;

        public CommandBarButton(string caption, string toolTip, EventHandler click, string command, Icon icon, string shortcut)
            : base(caption, command)
        {
            this.click = click;
            Icon = icon;
        }

        /// <summary>A user's click: the button's own handler, where it has one.</summary>
        public void PerformClick()
        {
            click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ControlCollection : List<CommandBarControl>
    {
        /// <summary>The control, at any depth, that runs this command; null when none does.</summary>
        public CommandBarControl this[string command]
        {
            get
            {
                foreach (CommandBarControl control in this)
                {
                    if (control.Command == command)
                        return control;
                    CommandBarControl subItem = control.SubItems[command];
                    if (subItem != null)
                        return subItem;
                }
                return null;
            }
        }
    }

    public class CommandBar
    {
        public CommandBar(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public ControlCollection ControlCollection { get; } = new ControlCollection();
    }

    public class CommandBarCollection : List<CommandBar>
    {
        public CommandBar this[string name]
        {
            get { return this.FirstOrDefault(b => b.Name == name); }
        }
    }
}
