/*
 * Edits the plug-in's settings. On load it lists the custom sub-entity names from the running
 * ActApplication, reads the saved ConfigItem from the workgroup plug-in path, checks the names
 * that item excludes, and shows its copy-record flag and toolbar caption. OK builds a fresh
 * ConfigItem from the controls and saves it through ConfigManager, while Cancel just closes. The
 * ActApplication reference captured in Load is reused by OK, so Load must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Norreren.Util.LinkedContactUpdater.Config;
using Act.UI;

namespace Norreren.Util.LinkedContactUpdater
{
    public partial class SettingsForm : Form
    {
        #region Private Members
        /// <summary>
        /// Set in SettingsForm_Load and read again by btnOK_Click to locate the config path.
        /// </summary>
        private ActApplication _actApp;
        private IContainer components = null;
        #endregion //Private Members

        #region Controls
        private GroupBox grbTables;
        private Button btnOK;
        private Button btnCancel;
        private CheckedListBox chkEntities;
        private Label lblEntities;
        private GroupBox grbLinkedRecords;
        private CheckBox chkCopyRecord;
        private Label lblCaption;
        private TextBox txtCaption;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        #endregion //Controls

        #region Constructor

        public SettingsForm()
        {
            // Runs before InitializeComponent, so no controls exist yet at this point.
            ValidateLicense(this);
            InitializeComponent();
        }

        #endregion //Constructor

        #region Methods
        private void SettingsForm_Load(object sender, EventArgs e)
        {
            try
            {
                _actApp = ActApplication.Instance;

                //List Entities

                var _availableEntities = _actApp.ActFramework.CustomEntities.GetCustomSubEntities();

                //Clear CheckedListBox Items 
                chkEntities.Items.Clear();
                // Only names are stored. Because the list is Sorted, items end up in alphabetical
                // order whatever order the entities are returned in.
                foreach (var entity in _availableEntities)
                {
                    chkEntities.Items.Add(entity.Name);
                }

                //Instantiate Parent Config file
                ConfigManager _parentConfigManager = new ConfigManager(_actApp.ActFramework
                       .SupplementalFileManager.Workgroup.GetTypePath(Act.Framework.SupplementalFiles.SupplementalType.Plugin, true));
                ConfigItem _parentConfigItem = _parentConfigManager.LoadConfig();
                // When no config has been saved, a default ConfigItem is used so the form still
                // opens.
                if (_parentConfigItem == null)
                {
                    _parentConfigItem = new ConfigItem();
                }

                #region Enable to include exceptions
                // Indices walk the sorted list, and an item is checked when its name appears in
                // the stored exclusions. Stored names that match no current entity have no item to
                // check.
                for (int i = 0; i < chkEntities.Items.Count; i++)
                {
                    var _active_table = chkEntities.Items[i];
                    if (_parentConfigItem.TablesToExlcude.Contains(_active_table))
                    {
                        chkEntities.SetItemChecked(i, true);
                    }
                }

                #endregion Enable to include exceptions

                this.chkCopyRecord.Checked = _parentConfigItem.CopyRecordManager;
                this.txtCaption.Text = _parentConfigItem.ToolbarCaption;

                // Writes the loaded or defaulted settings back before the user edits anything, and
                // Cancel does not undo this write.
                _parentConfigManager.SaveConfig(_parentConfigItem);

            }
            catch (Exception ex)
            {
                // Any failure is reported with the full exception text and leaves the form open.
                MessageBox.Show(ex.ToString(), StringResources.GetString(1062), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {

            try
            {

                ConfigManager _parentConfigManager = new ConfigManager(_actApp.ActFramework
                       .SupplementalFileManager.Workgroup.GetTypePath(Act.Framework.SupplementalFiles.SupplementalType.Plugin, true));
                // Started fresh rather than from the loaded item, so every setting not copied from
                // the controls below is saved with its ConfigItem default.
                ConfigItem _parentConfigItem = new ConfigItem();

                foreach (var _checked_Item in chkEntities.CheckedItems)
                {
                    _parentConfigItem.TablesToExlcude.Add(_checked_Item.ToString());
                }

                _parentConfigItem.CopyRecordManager = chkCopyRecord.Checked;
                _parentConfigItem.ToolbarCaption = txtCaption.Text;

                _parentConfigManager.SaveConfig(_parentConfigItem);

                // Reached only after the save succeeds. On an exception the form stays open for
                // another try.
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), StringResources.GetString(1062), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The using block disposes the modal About dialog once it closes.
            using (var aboutForm = new AboutForm())
            {
                aboutForm.ShowDialog();
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control names and captions come from StringResources lookups rather than literals. The
        /// Load handler is wired at the end, so SettingsForm_Load fills the controls after they
        /// exist.
        /// </summary>
        private void InitializeComponent()
        {
            this.grbTables = new GroupBox();
            this.chkEntities = new CheckedListBox();
            this.lblEntities = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.grbLinkedRecords = new GroupBox();
            this.lblCaption = new Label();
            this.txtCaption = new TextBox();
            this.chkCopyRecord = new CheckBox();
            this.menuStrip1 = new MenuStrip();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.grbTables.SuspendLayout();
            this.grbLinkedRecords.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grbTables
            // 
            this.grbTables.Controls.Add(this.chkEntities);
            this.grbTables.Controls.Add(this.lblEntities);
            this.grbTables.Location = new Point(12, 130);
            this.grbTables.Name = StringResources.GetString(4032);
            this.grbTables.Size = new Size(585, 217);
            this.grbTables.TabIndex = 0;
            this.grbTables.TabStop = false;
            this.grbTables.Text = StringResources.GetString(5594);
            // 
            // chkEntities
            // 
            this.chkEntities.CheckOnClick = true;
            this.chkEntities.FormattingEnabled = true;
            this.chkEntities.Location = new Point(9, 50);
            this.chkEntities.Name = StringResources.GetString(5640);
            this.chkEntities.Size = new Size(570, 154);
            this.chkEntities.Sorted = true;
            this.chkEntities.TabIndex = 1;
            // 
            // lblEntities
            // 
            this.lblEntities.AutoSize = true;
            this.lblEntities.Location = new Point(6, 23);
            this.lblEntities.Name = StringResources.GetString(4252);
            this.lblEntities.Size = new Size(386, 13);
            this.lblEntities.TabIndex = 0;
            this.lblEntities.Text = StringResources.GetString(5664);
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(441, 463);
            this.btnOK.Name = StringResources.GetString(5826);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = StringResources.GetString(5844);
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(522, 463);
            this.btnCancel.Name = StringResources.GetString(4538);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = StringResources.GetString(4560);
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // grbLinkedRecords
            // 
            this.grbLinkedRecords.Controls.Add(this.lblCaption);
            this.grbLinkedRecords.Controls.Add(this.txtCaption);
            this.grbLinkedRecords.Controls.Add(this.chkCopyRecord);
            this.grbLinkedRecords.Location = new Point(12, 52);
            this.grbLinkedRecords.Name = StringResources.GetString(5858);
            this.grbLinkedRecords.Size = new Size(585, 72);
            this.grbLinkedRecords.TabIndex = 3;
            this.grbLinkedRecords.TabStop = false;
            this.grbLinkedRecords.Text = StringResources.GetString(5880);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new Point(6, 49);
            this.lblCaption.Name = StringResources.GetString(4852);
            this.lblCaption.Size = new Size(114, 13);
            this.lblCaption.TabIndex = 2;
            this.lblCaption.Text = StringResources.GetString(5916);
            // 
            // txtCaption
            // 
            this.txtCaption.Location = new Point(126, 46);
            this.txtCaption.Name = StringResources.GetString(5964);
            this.txtCaption.Size = new Size(266, 20);
            this.txtCaption.TabIndex = 1;
            // 
            // chkCopyRecord
            // 
            this.chkCopyRecord.AutoSize = true;
            this.chkCopyRecord.Location = new Point(9, 19);
            this.chkCopyRecord.Name = StringResources.GetString(5986);
            this.chkCopyRecord.Size = new Size(399, 17);
            this.chkCopyRecord.TabIndex = 0;
            this.chkCopyRecord.Text = StringResources.GetString(6030);
            this.chkCopyRecord.UseVisualStyleBackColor = true;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = StringResources.GetString(4606);
            this.menuStrip1.Size = new Size(609, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = StringResources.GetString(4606);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = StringResources.GetString(4630);
            this.aboutToolStripMenuItem.Size = new Size(52, 20);
            this.aboutToolStripMenuItem.Text = StringResources.GetString(5056);
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(609, 498);
            this.Controls.Add(this.grbLinkedRecords);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.grbTables);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringResources.GetString(6186);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringResources.GetString(6214);
            this.Load += new EventHandler(this.SettingsForm_Load);
            this.grbTables.ResumeLayout(false);
            this.grbTables.PerformLayout();
            this.grbLinkedRecords.ResumeLayout(false);
            this.grbLinkedRecords.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion //Methods
    }
}
