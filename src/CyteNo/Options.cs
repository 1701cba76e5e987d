/*
 * Runs an options dialog that loads application settings into its controls when shown, and on OK
 * writes back each control's value. A setting is written only when it differs from the stored
 * value, and some changes also call into the main window or start background work. All settings
 * are read and written through Properties.Settings.Default, with the main window and the item view
 * reached through Commns. A separate button empties the history table in the entity store, and F1
 * opens the dialog's help topic.
 */
#region

using App;
using CyteNo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
#endregion

namespace CyteNo {
    /// <summary>
    /// A sealed dialog built on BasicDialog, which supplies the main and buttons layout panels used
    /// below and calls the overridden OK.
    /// </summary>
    public sealed class Options : UserControls.BasicDialog {
        #region Fields

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
        private FlowLayoutPanel taskbarFlowLayoutPanel;
        private CheckBox alwaysDelete;
        private Label label1;
        /// <summary>
        /// The item order set in InitializeComponent fixes the index meaning: 0 is taskbar only, 1
        /// is notification area only, 2 is both.
        /// </summary>
        private ComboBox SystemIndicators;
        private CheckBox allBookmarkable;
        private FlowLayoutPanel historyCountFlowLayoutPanel;
        private Label historyMinLabel1;
        /// <summary>
        /// Edits GroupTabsThreshold; its range of 1 to 100 keeps the int cast in OK in bounds.
        /// </summary>
        private NumericUpDown historyMinNumericUpDown;
        private Label historyMinLabel2;
        private CheckBox showImageThumbnailsOnlyCheckBox;
        private CheckBox historyCheckBox;
        private Button clearHistoryButton;
        CheckBox singleClickCheckBox;
        CheckBox notificationsMinimizeCheckBox;
        CheckBox removeOldRecycleBinCheckBox;
        CheckBox deleteZipByDefaultCheckBox;

        #endregion

        #region Constructors

        public Options()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each block compares a control with its stored setting and writes only on a difference,
        /// so the side-effect calls run only for real changes.
        /// </summary>
        protected override void OK()
        {
            #region "Always ask before deleting files prompt" settings check

            if (Properties.Settings.Default.DeleteAlwaysAsk != alwaysDelete.Checked) {
                Properties.Settings.Default.DeleteAlwaysAsk = alwaysDelete.Checked;
            }
            
            #endregion

            #region Taskbar/Notification Area settings check

            // Captured before the branches below overwrite HideWhenMinimized, because the icon
            // update after them depends on the earlier value.
            bool wasInTaskbar = !Properties.Settings.Default.HideWhenMinimized;

            // Any branch that flips HideWhenMinimized first posts a restart notice. For example,
            // going from notification area only (index 1) to index 0 hides the icon, posts the
            // notice and clears HideWhenMinimized.
            if (SystemIndicators.SelectedIndex == 0) {
                Properties.Settings.Default.NotifyIconVisible = false;
                if (Properties.Settings.Default.HideWhenMinimized) {
                    InfoRestart();
                    Properties.Settings.Default.HideWhenMinimized = false;
                }
            }
            else if (SystemIndicators.SelectedIndex == 1) {
                Properties.Settings.Default.NotifyIconVisible = true;
                if (!Properties.Settings.Default.HideWhenMinimized) {
                    InfoRestart();
                    Properties.Settings.Default.HideWhenMinimized = true;
                }
            }
            else {
                Properties.Settings.Default.NotifyIconVisible = true;
                if (Properties.Settings.Default.HideWhenMinimized) {
                    InfoRestart();
                    Properties.Settings.Default.HideWhenMinimized = false;
                }
            }

            // This is false only when the app was hiding when minimized and the icon is now off.
            // Going from index 1 to 0 therefore leaves the live tray icon visible and changes only
            // the stored flag.
            if (wasInTaskbar || Properties.Settings.Default.NotifyIconVisible) {
                Commns.MW.notifyIcon1.Visible = Properties.Settings.Default.NotifyIconVisible;
            }
            
            #endregion

            #region Thumbnail setting change check

            // Computed before ShowImageThumbnailsOnly is written further down; once written, the
            // two values would always match.
            bool thumbnailsChanged = !(showImageThumbnailsOnlyCheckBox.Checked == Properties.Settings.Default.ShowImageThumbnailsOnly);

            #endregion

            #region Allow bookmarking removable drives

            if (Properties.Settings.Default.AllBookmarkable != allBookmarkable.Checked) {
                Properties.Settings.Default.AllBookmarkable = allBookmarkable.Checked;
            }

            #endregion

            #region Always group tabs to icon view, except for less than number of items

            if (Properties.Settings.Default.GroupTabsThreshold != (int)historyMinNumericUpDown.Value) {
                Properties.Settings.Default.GroupTabsThreshold = (int)historyMinNumericUpDown.Value;
            }

            #endregion

            #region ShowImageThumbnails

            if (Properties.Settings.Default.ShowImageThumbnailsOnly != showImageThumbnailsOnlyCheckBox.Checked) {
                Properties.Settings.Default.ShowImageThumbnailsOnly = showImageThumbnailsOnlyCheckBox.Checked;
            }

            #endregion

            #region Store location statistics

            if (Properties.Settings.Default.RecordStatistics != historyCheckBox.Checked) {
                Properties.Settings.Default.RecordStatistics = historyCheckBox.Checked;
                // Statistics nodes in the main window are rebuilt only when the recording flag
                // actually changes.
                Commns.MW.UpdateStatisticsNodes();
            }

            #endregion

            #region SingleClickOpen

            if (Properties.Settings.Default.SingleClickLaunch != singleClickCheckBox.Checked) {
                Properties.Settings.Default.SingleClickLaunch = singleClickCheckBox.Checked;
            }

            #endregion

            #region CheckOldRecycleBin

            if (Properties.Settings.Default.CheckOldRecycle != removeOldRecycleBinCheckBox.Checked) {
                Properties.Settings.Default.CheckOldRecycle = removeOldRecycleBinCheckBox.Checked;
                if (removeOldRecycleBinCheckBox.Checked) {
                    // The purge starts only when the option is switched on. It runs on a task pool
                    // thread and is not awaited, so OK goes on at once.
                    Task.Factory.StartNew(Handlers.PurgeOldRecycledFiles);
                }
            }

            #endregion

            #region DeleteOnExtract

            if (Properties.Settings.Default.DeleteOnExtract != deleteZipByDefaultCheckBox.Checked) {
                Properties.Settings.Default.DeleteOnExtract = deleteZipByDefaultCheckBox.Checked;
                Commns.MW.ApplyDeleteOnExtract();
            }

            #endregion

            #region MinimizeNotifications

            if (Properties.Settings.Default.MinimizeNotifications != notificationsMinimizeCheckBox.Checked) {
                Properties.Settings.Default.MinimizeNotifications = notificationsMinimizeCheckBox.Checked;
                Commns.MW.SetMinimizeNotifications();
            }

            #endregion

            // The save timer is restarted once, after all settings have been written.
            Commns.RestartPropertiesSaveTimer();

            Close();

            // Runs after Close. File items with shell extensions whose extension maps to neither
            // the images nor the videos category get image index 1 and are flagged for an icon
            // update. Then the view resets its update state and redraws its tiles.
            if (thumbnailsChanged) {
                foreach (ItemListView.FileItem i in Commns.ItemsC.AllItems.Where(c => c.File is FileInfo && Handlers.HasShellExtensions(c.File.Extension) && !string.Equals(IconsCollection.GetMimeFromExtension(c.File.Extension), UiStrings.Images, StringComparison.Ordinal) && !string.Equals(IconsCollection.GetMimeFromExtension(c.File.Extension), UiStrings.Videos, StringComparison.Ordinal))) {
                    i.ImageIndex = 1;
                    i.UpdateIcon = true;
                }
                Commns.ItemsC.ResetUpdate();
                Commns.ItemsC.RenderTiles();
            }
        }

        /// <summary>
        /// Adds a restart-required message with the information icon to the main window's notify
        /// box. At most one branch in OK calls it per click.
        /// </summary>
        void InfoRestart()
        {
            NotificationItem n = new NotificationItem {
                Icon = SystemIcons.Information,
                Text = UiStrings.RestartRequired
            };
            Commns.MW.notifyBox.AddMessage(n);
        }

        /// <summary>
        /// The taskbar choice is rebuilt from two flags. Not hiding while the icon is visible
        /// selects 2, the icon visible while hiding selects 1, and every other case, including
        /// hiding with no icon, selects 0. The threshold box gets its value in InitializeComponent
        /// instead.
        /// </summary>
        void Options_Load(object sender,EventArgs e)
        {
            historyCheckBox.Text = UiStrings.RecordHistory;
            alwaysDelete.Checked = Properties.Settings.Default.DeleteAlwaysAsk;
            if (!Properties.Settings.Default.HideWhenMinimized && Properties.Settings.Default.NotifyIconVisible) {
                SystemIndicators.SelectedIndex = 2;
            }
            else if (Properties.Settings.Default.NotifyIconVisible) {
                SystemIndicators.SelectedIndex = 1;
            }
            else {
                SystemIndicators.SelectedIndex = 0;
            }
            allBookmarkable.Checked = Properties.Settings.Default.AllBookmarkable;
            showImageThumbnailsOnlyCheckBox.Checked = Properties.Settings.Default.ShowImageThumbnailsOnly;
            historyCheckBox.Checked = Properties.Settings.Default.RecordStatistics;
            singleClickCheckBox.Checked = Properties.Settings.Default.SingleClickLaunch;
            notificationsMinimizeCheckBox.Checked = Properties.Settings.Default.MinimizeNotifications;
            removeOldRecycleBinCheckBox.Checked = Properties.Settings.Default.CheckOldRecycle;
            deleteZipByDefaultCheckBox.Checked = Properties.Settings.Default.DeleteOnExtract;
        }

        /// <summary>
        /// On success the button is relabelled and disabled, so it can clear the history only once
        /// each time the dialog is shown.
        /// </summary>
        void ClearHistoryButtonClick(object sender,MouseEventArgs e)
        {
            try {
                // Taking EOCLocker keeps this delete from running alongside other code that locks
                // the same object. The context is created and disposed inside the lock.
                lock (Commns.EOCLocker) {
                    using (EntityObjectContext dc = new EntityObjectContext(Commns.EntityConnectionString)) {
                        dc.ExecuteStoreCommand(UiStrings.DeleteContentTable);
                    }
                }
            } catch (Exception ex) {
                // A failed delete is shown and leaves the button as it was, to be tried again.
                Commns.ReportException(ex);
                return;
            }
            clearHistoryButton.Text = UiStrings.HistoryCleared;
            clearHistoryButton.Enabled = false;
        }

        /// <summary>
        /// Marking the event handled keeps it from bubbling to parent controls before the help
        /// topic opens.
        /// </summary>
        private void Options_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            hlpevent.Handled = true;
            Help.ShowHelp(this, UiStrings.Help, HelpNavigator.Topic, UiStrings.OptionsHelpTopic);
        }
        #endregion

        #region Windows

        #region Dispose

        /// <summary>
        /// Disposes the optional components container before the base class disposes the dialog
        /// itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            taskbarFlowLayoutPanel = new FlowLayoutPanel();
            alwaysDelete = new CheckBox();
            label1 = new Label();
            SystemIndicators = new ComboBox();
            allBookmarkable = new CheckBox();
            historyCountFlowLayoutPanel = new FlowLayoutPanel();
            historyMinLabel1 = new Label();
            historyMinNumericUpDown = new NumericUpDown();
            historyMinLabel2 = new Label();
            showImageThumbnailsOnlyCheckBox = new CheckBox();
            historyCheckBox = new CheckBox();
            clearHistoryButton = new Button();
            singleClickCheckBox = new CheckBox();
            notificationsMinimizeCheckBox = new CheckBox();
            removeOldRecycleBinCheckBox = new CheckBox();
            deleteZipByDefaultCheckBox = new CheckBox();
            buttonsFlowLayoutPanel.SuspendLayout();
            taskbarFlowLayoutPanel.SuspendLayout();
            mainFlowLayoutPanel.SuspendLayout();
            SuspendLayout();

            alwaysDelete.AutoSize = true;
            alwaysDelete.Text = UiStrings.AskBeforeDelete;
            alwaysDelete.UseVisualStyleBackColor = true;

            label1.AutoSize = true;
            label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            label1.Margin = new Padding(0, 0, 0, 0);
            label1.Text = UiStrings.ShowApplicationIcon;

            SystemIndicators.DropDownStyle = ComboBoxStyle.DropDownList;
            SystemIndicators.FormattingEnabled = true;
            SystemIndicators.Items.AddRange(new object[] {
                                                                UiStrings.TaskbarOnly,
                                                                UiStrings.NotificationAreaOnly,
                                                                UiStrings.TaskbarAndNotificationArea});
            SystemIndicators.TabIndex = 2;

            allBookmarkable.AutoSize = true;
            allBookmarkable.Text = UiStrings.AllowBookmarkingRemovable;
            allBookmarkable.UseVisualStyleBackColor = true;

            historyCountFlowLayoutPanel.AutoSize = true;
            historyCountFlowLayoutPanel.Controls.AddRange(new Control[] {
                                                                  historyMinLabel1,
                                                                  historyMinNumericUpDown,
                                                                  historyMinLabel2});

            historyMinLabel1.AutoSize = true;
            historyMinLabel1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            historyMinLabel1.Margin = new Padding(0, 0, 0, 0);
            historyMinLabel1.Text = UiStrings.NeverMove;

            historyMinNumericUpDown.Value = (decimal)Settings.Default.GroupTabsThreshold;
            historyMinNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            historyMinNumericUpDown.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            historyMinNumericUpDown.Margin = new Padding(5, 5, 5, 5);
            historyMinNumericUpDown.Size = new Size(40, 16);

            historyMinLabel2.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            historyMinLabel2.AutoSize = true;
            historyMinLabel2.Margin = new Padding(0, 0, 0, 0);
            historyMinLabel2.Text = UiStrings.ItemsOptions;

            showImageThumbnailsOnlyCheckBox.AutoSize = true;
            showImageThumbnailsOnlyCheckBox.Text = UiStrings.ShowThumbsAllFiles;
            showImageThumbnailsOnlyCheckBox.UseVisualStyleBackColor = true;

            historyCheckBox.AutoSize = true;
            historyCheckBox.Text = UiStrings.RecordHistory;
            historyCheckBox.UseVisualStyleBackColor = true;

            clearHistoryButton.AutoSize = true;
            clearHistoryButton.UseVisualStyleBackColor = true;
            clearHistoryButton.Text = UiStrings.ClearHistoryData;
            clearHistoryButton.MouseClick += ClearHistoryButtonClick;

            singleClickCheckBox.AutoSize = true;
            singleClickCheckBox.Text = UiStrings.SingleClickOpen;
            singleClickCheckBox.UseVisualStyleBackColor = true;

            removeOldRecycleBinCheckBox.AutoSize = true;
            removeOldRecycleBinCheckBox.Text = UiStrings.RemoveOldRecycleBin;
            removeOldRecycleBinCheckBox.UseVisualStyleBackColor = true;

            deleteZipByDefaultCheckBox.AutoSize = true;
            deleteZipByDefaultCheckBox.Text = UiStrings.DeleteZipOnExtract;
            deleteZipByDefaultCheckBox.UseVisualStyleBackColor = true;
            
            notificationsMinimizeCheckBox.AutoSize = true;
            notificationsMinimizeCheckBox.Text = UiStrings.AlwaysMinimizeNotifications;
            notificationsMinimizeCheckBox.UseVisualStyleBackColor = true;

            taskbarFlowLayoutPanel.AutoSize = true;
            taskbarFlowLayoutPanel.Controls.AddRange(new Control[] {
                                                                  label1,
                                                                  SystemIndicators});
            taskbarFlowLayoutPanel.FlowDirection = FlowDirection.LeftToRight;
            taskbarFlowLayoutPanel.Margin = new Padding(0, 0, 0, 0);

            mainFlowLayoutPanel.Controls.AddRange(new Control[] {
                                                                singleClickCheckBox,
                                                                alwaysDelete,
                                                                taskbarFlowLayoutPanel,
                                                                allBookmarkable,
                                                                historyCountFlowLayoutPanel,
                                                                showImageThumbnailsOnlyCheckBox,
                                                                notificationsMinimizeCheckBox,
                                                                removeOldRecycleBinCheckBox,
                                                                deleteZipByDefaultCheckBox,
                                                                historyCheckBox,
                                                                clearHistoryButton,
                                                                buttonsFlowLayoutPanel});

            Text = UiStrings.Options;
            HelpRequested += Options_HelpRequested;
            Load += Options_Load;
            buttonsFlowLayoutPanel.ResumeLayout(false);
            Size = new Size(0,0);
            Text = UiStrings.Options;
            buttonsFlowLayoutPanel.ResumeLayout(false);
            taskbarFlowLayoutPanel.ResumeLayout(false);
            mainFlowLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);

            PerformLayout();

        }
        #endregion
        #endregion
    }
}
