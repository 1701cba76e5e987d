/*
 * Sets up the main window at startup and handles the location bar and the back and forward
 * buttons. The constructor checks trust and moves settings to the new version. It then picks the
 * profile and database folders, scales layout sizes to the screen DPI and creates the folders, all
 * before InitializeComponent runs. Back and forward either move inside the selected tab's History
 * list or switch to another tab in TabsMRU. UpdateBackForwardButtons stores the default direction
 * in backToTab and forwardToTab, and a Shift click, a middle click or holding the left button
 * flips it through XOR in NavigateBack and NavigateForward.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Media;
using Microsoft.Win32;
using System.Threading;
using System.Drawing;
using System.Reflection;
using App;

namespace CyteNo
{    
    public sealed partial class MainWindow
    {
        object restrictedNodesLocker = new object(), watchersLocker = new object();

        object driveWatchersLocker = new object();

        List<FileSystemWatcher> DriveWatchers = new List<FileSystemWatcher>();
        List<FileSystemWatcher> DirWatchers = new List<FileSystemWatcher>();
        internal List<ShellNew> ShellNewList = new List<ShellNew>();

        DateTime LastNodeOverTime = DateTime.Now;
        Point tvFolderMouseOverPoint = new Point(-50, -50);

        /// <summary>
        /// Tabs in order of use, most recent first: Next leads to tabs used earlier (back) and
        /// Previous to tabs used later (forward).
        /// </summary>
        internal LinkedList<TabDescriptor> TabsMRU = new LinkedList<TabDescriptor>();
        internal List<TabDescriptor> Tabs = new List<TabDescriptor>();
        FrequencyComparer ItemComparer = new FrequencyComparer();
        System.Windows.Forms.Timer clipboardTimer = new System.Windows.Forms.Timer();

        public MainWindow()
        {
            // Set first, so the window is registered even when one of the checks below returns
            // early.
            Commns.MW = this;
            // Without full trust the constructor shows an error and returns before any later
            // setup, InitializeComponent included.
            if (!Assembly.GetExecutingAssembly().IsFullyTrusted)
            {
                MessageBox.Show(UiStrings.NotInTrustMode, UiStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Runs once per new assembly version: Upgrade brings in the settings saved by the
            // earlier version, and storing the current version stops this block from running
            // again.
            if (CyteNo.Properties.Settings.Default.Version != Assembly.GetExecutingAssembly().GetName().Version)
            {
                CyteNo.Properties.Settings.Default.Upgrade();
                CyteNo.Properties.Settings.Default.Reload();
                CyteNo.Properties.Settings.Default.Version = Assembly.GetExecutingAssembly().GetName().Version;
                if (Assembly.GetExecutingAssembly().GetName().Version.Major != CyteNo.Properties.Settings.Default.Version.Major)
                {
                    if (Assembly.GetExecutingAssembly().GetName().Version.MajorRevision != CyteNo.Properties.Settings.Default.Version.MajorRevision)
                    {
                        CyteNo.Properties.Settings.Default.sn ="";
                    }
                }
            }
            Commns.RoamingProfilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ImageResources.CompanyName, ImageResources.PathName);
            // Tags stay in the local application data folder unless StoreTagsRoaming is set. In
            // that case the database path equals the roaming profile path, and the second
            // directory check below finds the folder already there.
            if (!CyteNo.Properties.Settings.Default.StoreTagsRoaming)
                Commns.DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ImageResources.CompanyName, ImageResources.PathName);
            else
                Commns.DatabasePath = Commns.RoamingProfilePath;
            // Appends the data source to the shared connection string, pointing it at the database
            // file in DatabasePath.
            Commns.EntityConnectionString += @";Data Source=" + Path.Combine(Commns.DatabasePath, "data.ffs_db");

            Commns.DragImageList = new ImageList();
            // True for Windows versions above 6.1, for example 6.2 or 10.0, where menus use the
            // system image renderer. Older versions use the Office-style renderer.
            Commns.SystemRenderer = Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1);
            if (Commns.SystemRenderer)
                Commns.SysMenuRenderer = new SystemImageToolStripRenderer();
            else
                Commns.SysMenuRenderer = new SystemImageOfficeRenderer();
            IconsCollection.UniqueIcons.ImageSize = new Size(32, 32);
            IconsCollection.UniqueIcons.ColorDepth = ColorDepth.Depth32Bit;
            Commns.DragImageList.ImageSize = new Size(32, 32);
            Commns.DragImageList.ColorDepth = ColorDepth.Depth32Bit;

            Graphics gr = CreateGraphics();
            // Ratios against the 96 DPI baseline. At 144 DPI both are 1.5, so ItemHeight becomes
            // (int)(47 * 1.5) = 70 and LinkWidth becomes 225.
            Commns.DpiXratio = gr.DpiX / 96f;
            Commns.DpiYratio = gr.DpiY / 96f;
            gr.Dispose();
            Commns.ItemHeight = (int)(47 * Commns.DpiYratio);
            // Truncation makes the spacing 1 at 96 and 120 DPI and 2 at 192 DPI. Below 96 DPI, for
            // example 0.75 at 72 DPI, it would be 0, which the clamp below raises to 1.
            Commns.ItemSpacing = (int)(Commns.DpiYratio);
            Commns.LinkWidth = (int)(150 * Commns.DpiXratio);
            if (Commns.ItemSpacing < 1) Commns.ItemSpacing = 1;
            BookmarkRectangle = new Rectangle((int)(2 * Commns.DpiXratio), (int)(5 * Commns.DpiYratio), (int)(ImageResources.starEmpty.Width * Commns.DpiXratio), (int)(ImageResources.starEmpty.Height * Commns.DpiYratio));
            // Layout boxes drawn in each item, scaled the same way. At ratio 1.5 IconRectangle is
            // (40, 12, 48, 48), and FullIconRectangle spans the whole item height.
            IconRectangle = new Rectangle((int)(27 * Commns.DpiXratio), (int)(8 * Commns.DpiYratio), (int)(32 * Commns.DpiXratio), (int)(32 * Commns.DpiYratio));
            FullIconRectangle = new Rectangle((int)(27 * Commns.DpiXratio), 0, (int)(32 * Commns.DpiYratio), Commns.ItemHeight);
            ClipRectangle = new Rectangle((int)(44 * Commns.DpiXratio), (int)(7 * Commns.DpiYratio), (int)(16 * Commns.DpiXratio), (int)(16 * Commns.DpiYratio));
            Commns.isInitialized = false;
            // Ticks every 60 ms into ClipboardTimerTick once started; it is only set up here, not
            // started.
            clipboardTimer.Interval = 60;
            clipboardTimer.Tick += new EventHandler(ClipboardTimerTick);
            Watchers = new List<FileSystemWatcher>();

            // Each folder is created only if missing. A failure shows the path and ends the
            // constructor before InitializeComponent.
            if (!Directory.Exists(Commns.RoamingProfilePath))
            {
                try
                {
                    Directory.CreateDirectory(Commns.RoamingProfilePath);
                }
                catch
                {
                    MessageBox.Show(UiStrings.CannotCreateDirectory + Commns.Newline + Commns.RoamingProfilePath, UiStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            if (!Directory.Exists(Commns.DatabasePath))
            {
                try
                {
                    Directory.CreateDirectory(Commns.DatabasePath);
                }
                catch
                {
                    MessageBox.Show(UiStrings.CannotCreateDirectory + Commns.Newline + Commns.DatabasePath, UiStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            InitializeComponent();
        }

        private void OnBackButtonClick(object sender, EventArgs e)
        {
            // Holding Shift while clicking makes NavigateBack flip its default direction.
            NavigateBack(Control.ModifierKeys == Keys.Shift);
        }
      
        /// <summary>
        /// Selects the whole address on the first click only. clickHandled is set when the bar is
        /// entered with a mouse button down and cleared here, so later clicks can place the caret.
        /// </summary>
        private void OnLocationBarMouseDown(object sender, MouseEventArgs e)
        {
            if (clickHandled)
                ((ToolStripTextBox)sender).SelectAll();
            clickHandled = false;
        }

        private void OnLocationBarMouseEnter(object sender, EventArgs e)
        {
            locationBarToolStrip.BackColor = SystemColors.Window;
        }

        private void OnLocationBarMouseLeave(object sender, EventArgs e)
        {
            if (!locationBarToolStrip.Focused)
                locationBarToolStrip.BackColor = Commns.SidebarColor;
        }

        private void OnLocationBarEntered(object sender, EventArgs e)
        {
            // Only a mouse press sets the flag, so entering the bar with the keyboard leaves the
            // existing selection alone.
            if (Control.MouseButtons != MouseButtons.None)
                clickHandled = true;
        }

        private void OnLocationBarKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Escape with text restores the bar and selects it all. With an empty bar, it moves
            // focus to the first rendered item if that item is visible.
            if (e.KeyCode == Keys.Escape)
            {
                if (locationBarToolStrip.Text.Length > 0)
                {
                    RestoreLocationBar();
                    locationBarToolStrip.SelectAll();
                }
                else if (Commns.ItemsC.Rendered[0].Visible)
                {
                    Commns.ItemsC.Rendered[0].Focus();
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Return with text navigates to it; an empty bar refreshes the current view
                // instead.
                if (locationBarToolStrip.Text.Length > 0)
                    NavigateFromLocationBar(locationBarToolStrip);
                else
                    RefreshCollectionView(true);
            }
            else if (((e.KeyCode == Keys.Left && Control.ModifierKeys == Keys.Alt) || e.KeyCode == Keys.BrowserBack) && Commns.ItemsC.Renamed == null && tsBack.Enabled)
            {
                NavigateBack(false);
            }
            else if (Control.ModifierKeys == Keys.Alt)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            // Runs after the branches above, so every Ctrl or Alt combination ends up marked
            // handled and its key press suppressed.
            if (e.Control || e.Alt)
            {
                e.SuppressKeyPress = e.Handled = true;
            }
        }

        private void OnGoButtonClick(object sender, EventArgs e)
        {
            NavigateFromLocationBar(goButton);
        }

        void OnBackForwardMouseDown(object sender, MouseEventArgs e)
        {
            // Starts the hold delay. If the button is still down when backForwardClickTimer ticks,
            // OnBackForwardHover marks a hold. Leaving the button stops the timer first.
            if (e.Button == MouseButtons.Left)
            {
                backForwardClickTimer.Start();
            }
        }

        /// <summary>
        /// Runs when the pointer leaves the back or forward button (their MouseLeave; the hold
        /// delay's timer ticks OnBackForwardHover). It restores the button image for the normal
        /// click target and clears the hold flag, so a released hold does not leak into the next
        /// click.
        /// </summary>
        void OnBackForwardMouseLeave(object sender, EventArgs e)
        {
            backForwardClickTimer.Stop();
            if (sender == tsBack)
            {
                if (SelectedTab.History.Count > 1 && isBackInsideTab)
                    tsBack.Image = ImageResources.arrow_left;
                else if (!isBackInsideTab)
                    tsBack.Image = ImageResources.arrow_lefttab;
            }
            else if (sender == tsForward)
            {
                if (HistoryCummulationTab != null && !forwardToTab)
                    tsForward.Image = ImageResources.arrow_right;
                else if (forwardToTab)
                    tsForward.Image = ImageResources.arrow_righttab;
            }
            backForwardClickHovered = false;
        }

        void OnBackButtonMiddleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
                NavigateBack(true);
        }

        void NavigateBack(bool IsModified)
        {
            // TabsMRU is ordered most recent first, so Next is the tab used before this one. Where
            // SelectedTab is not in the list, the cumulation tab stands in for it, as in
            // UpdateBackForwardButtons.
            LinkedListNode<TabDescriptor> pT = (TabsMRU.Find(SelectedTab) ?? TabsMRU.Find(HistoryCummulationTab)).Next;
            // XOR flips the default chosen by UpdateBackForwardButtons. For example, with
            // backToTab false, a Shift click while the earlier tab has a current collection makes
            // it true and switches tabs. A hold does the same even when no earlier tab exists.
            backToTab ^= (IsModified && pT != null && pT.Value.CurrentHistory != null) || backForwardClickHovered;
            if (!backToTab)
            {
                // Going back inside the tab passes the index of the entry before the last (for 3
                // entries, index 1) to TrimForwardHistory. It then loads whatever CurrentHistory
                // is afterwards.
                TrimForwardHistory(SelectedTab.History.Count - 2);
                NewCurrentCollection(SelectedTab.CurrentHistory, true, true, false);
            }
            else
            {
                if (HistoryCummulationTab != null)
                {
                    // When leaving for another tab, the current collection goes to the front of
                    // the cumulation tab's history and gets a pinned node in its tree. Index 0 is
                    // what the forward tooltip offers.
                    HistoryCummulationTab.History.Insert(0, CurrentCollection);
                   HistoryCummulationTab.TreeNode.Nodes.Add(CreatePinnedNode(CurrentCollection)); 
                }
                if (pT != null)
                {
                    isTabSelectedFromHistory = true;
                    // A grouped target tab's group node is expanded before the tab is selected.
                    // The cumulation tab is closed before SelectedTab changes.
                    if (pT.Value.isGrouped)
                        OldHistoryTreeNode.Expand();
                    if (HistoryCummulationTab != null)
                        CloseCumulationTab(true);
                    SelectedTab = pT.Value;
                }
            }
            // The hold only counts for the navigation it was made for.
            backForwardClickHovered = false;
        }

        void OnBackForwardHover(object sender, EventArgs e)
        {
            backForwardClickTimer.Stop();
            // Runs when the hold timer ticks. If the left button is still down, the image previews
            // the direction a release will take, which is the flipped default.
            if (Control.MouseButtons == MouseButtons.Left)
            {
                backForwardClickHovered = true;
                if (tsBack.Selected)
                {
                    // For back, the flip leads into the tab's own history when backToTab is set or
                    // no earlier tab has a collection. With one or no history entry there is
                    // nothing to flip to, so the hold is dropped.
                    if (backToTab || (TabsMRU.Find(SelectedTab) ?? TabsMRU.Find(HistoryCummulationTab)).Next == null || (TabsMRU.Find(SelectedTab) ?? TabsMRU.Find(HistoryCummulationTab)).Next.Value.CurrentHistory == null)
                        if (SelectedTab.History.Count > 1)
                            tsBack.Image = ImageResources.arrow_left;
                        else
                        {//Not 100% accurate backForwardClickHovered setter, but close enough
                            backForwardClickHovered = false;
                        }
                    else
                        tsBack.Image = ImageResources.arrow_lefttab;
                }
                else if (tsForward.Selected)
                {
                    // Forward uses the cumulation tab's place in TabsMRU when it exists, as
                    // NavigateForward does.
                    TabDescriptor selTab = HistoryCummulationTab != null ? HistoryCummulationTab : SelectedTab;
                    LinkedListNode<TabDescriptor> pT = this.TabsMRU.Find(selTab).Previous;
                    // If the flip would reach the cumulation history, the plain arrow is shown; if
                    // there is none, the hold is dropped. Otherwise a later tab exists and the tab
                    // arrow is shown.
                    if (forwardToTab || pT == null || pT.Value.CurrentHistory == null)
                        if (HistoryCummulationTab != null)
                            tsForward.Image = ImageResources.arrow_right;
                        else
                        {
                            backForwardClickHovered = false;
                        }
                    else
                    {
                        backForwardClickHovered = true;
                        tsForward.Image = ImageResources.arrow_righttab;
                    }
                }
            }
        }

        private void OnForwardButtonClick(object sender, EventArgs e)
        {
            NavigateForward(Control.ModifierKeys == Keys.Shift);
        }

        private void OnForwardButtonMiddleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
                NavigateForward(true);
        }

        private void NavigateForward(bool IsModified)
        {
            LinkedListNode<TabDescriptor> pT = null;
            // The later-used tab is found from the cumulation tab's place when it exists,
            // otherwise from SelectedTab.
            if (HistoryCummulationTab != null)
                pT = TabsMRU.Find(HistoryCummulationTab).Previous;
            else
                pT = TabsMRU.Find(SelectedTab).Previous;
            // As in NavigateBack, a modifier or a hold flips the default, but only when a later
            // tab exists.
            forwardToTab ^= (IsModified && pT != null && pT.Value.CurrentHistory != null) || (backForwardClickHovered && pT != null);
            if (HistoryCummulationTab != null && !forwardToTab)
            {
                // Without the flip, forward steps back into the collections kept by the cumulation
                // tab. TrimBackHistory(1) runs before the current history is reloaded.
                TrimBackHistory(1);
                NewCurrentCollection(SelectedTab.CurrentHistory, true, true, false);
            }
            else
            {
                isTabSelectedFromHistory = true;
                SelectedTab = pT.Value;
            }
        }

        internal void UpdateBackForwardButtons()
        {
            // With no selected tab or no tabs in use, both buttons are disabled and the menu is
            // left as it was.
            if (SelectedTab == null || TabsMRU.Count == 0)
            {
                tsBack.Enabled = tsForward.Enabled = false;
                return;
            }
            LinkedListNode<TabDescriptor> Current = TabsMRU.Find(SelectedTab);
            // SelectedTab can be missing from TabsMRU while the cumulation tab stands in for it.
            // If both are missing, as while NavigateBack closes the cumulation tab before it
            // selects the tab to go back to, there is nothing to go back or forward to yet.
            if (Current == null) Current = TabsMRU.Find(HistoryCummulationTab);
            if (Current == null)
            {
                tsBack.Enabled = tsForward.Enabled = false;
                return;
            }
            LinkedListNode<TabDescriptor> pT = Current.Next;
            // Back is enabled when the tab has at least two history entries and isBackInsideTab is
            // set, or when an earlier tab has a current collection. In-tab history wins and sets
            // backToTab to false.
            if (SelectedTab.History.Count > 1 && isBackInsideTab || (pT != null && pT.Value.CurrentHistory != null))
            {
                tsBack.Enabled = true;
                if (SelectedTab.History.Count > 1 && isBackInsideTab)
                {
                    // The tooltip names the entry before the last; when an earlier tab is also
                    // reachable, it adds the hint to hold the mouse button for that tab.
                    tsBack.ToolTipText = UiStrings.GoBackTo + Commns.Newline + SelectedTab.History[SelectedTab.History.Count - 2].Name;
                    if (pT != null)
                        if (pT.Value.CurrentHistory != null)
                            tsBack.ToolTipText += Commns.Newline2 + UiStrings.HoldMouseMessageBack + Commns.Newline + pT.Value.CurrentHistory.Name;
                    tsBack.Image = ImageResources.arrow_left;
                    backToTab = false;
                }
                else
                {
                    backToTab = true;
                    tsBack.ToolTipText = UiStrings.GoBackToTab + Commns.Newline + pT.Value.CurrentHistory.Name;
                    tsBack.Image = ImageResources.arrow_lefttab;
                }
            }
            else
            {
                tsBack.Enabled = false;
                tsBack.Image = ImageResources.arrow_left;
                tsBack.ToolTipText = UiStrings.Back;
            }

            LinkedListNode<TabDescriptor> nT = Current.Previous;
            // Forward prefers the cumulation history when it has entries. Otherwise it falls back
            // to the later tab, which this condition guarantees exists in that case.
            if ((HistoryCummulationTab != null && HistoryCummulationTab.History.Count > 0) || (nT != null && nT.Value.CurrentHistory != null))
            {
                tsForward.Enabled = true;
                if (HistoryCummulationTab != null)
                {
                    if (HistoryCummulationTab.History.Count > 0)
                    {
                        tsForward.ToolTipText = UiStrings.GoForwardTo + Commns.Newline + HistoryCummulationTab.History[0].Name;
                        if (nT != null)
                            if (nT.Value.CurrentHistory != null)
                                tsForward.ToolTipText += Commns.Newline2 + UiStrings.HoldMouseMessageForward + Commns.Newline + nT.Value.CurrentHistory.Name;
                        tsForward.Image = ImageResources.arrow_right;
                        forwardToTab = false;
                    }
                    else
                        forwardToTab = true;
                }
                else
                    forwardToTab = true;
                if (forwardToTab)
                {
                    tsForward.ToolTipText = UiStrings.ForwardToTab + Commns.Newline + nT.Value.CurrentHistory.Name;
                    tsForward.Image = ImageResources.arrow_righttab;
                }
            }
            else
            {
                tsForward.Enabled = false;
                tsForward.Image = ImageResources.arrow_right;
                tsForward.ToolTipText = UiStrings.Forward;
            }
            // The menu is rebuilt on every update. The tab's own entries are listed newest first,
            // tagged with their int index, and the current one is checked.
            historyContextMenuStrip.Items.Clear();
            if (SelectedTab.History.Count > 0)
                for (int i = SelectedTab.History.Count - 1; i >= 0; i--)
                {
                    ToolStripMenuItem bt = new ToolStripMenuItem();
                    bt.Enabled = true;
                    bt.Checked = SelectedTab.CurrentHistory.isAbsolutelyEqual(SelectedTab.History[i]);
                    bt.Text = SelectedTab.History[i].Name;
                    bt.Tag = i;
                    bt.Click += new EventHandler(OnHistoryItemClick);
                    historyContextMenuStrip.Items.Add(bt);
                }
            if (isLastCollectionFromBackForward && HistoryCummulationTab != null)
            {
                for (int i = 0; i < HistoryCummulationTab.History.Count; i++)
                {
                    ToolStripMenuItem bt = new ToolStripMenuItem();
                    bt.Enabled = true;
                    bt.Checked = false;
                    bt.Text = HistoryCummulationTab.History[i].Name;
                    // Cumulation entries get double tags (0.1, 1.1, …) instead of int tags, so the
                    // two kinds of entry carry tags of different types for OnHistoryItemClick.
                    bt.Tag = i + 0.1;
                    bt.Click += new EventHandler(OnHistoryItemClick);
                    historyContextMenuStrip.Items.Add(bt);
                }
            }
            // Adds a trailing entry that jumps to the previously used tab, when that tab has a
            // current collection to show, as the tooltip code above also asks.
            if (pT != null && pT.Value != null && pT.Value.CurrentHistory != null)
            {
                ToolStripSeparator sep = new ToolStripSeparator();
                ToolStripMenuItem bt = new ToolStripMenuItem();
                bt.Text = UiStrings.Tab + Commns.Newline + pT.Value.CurrentHistory.Name;
                bt.Click += new EventHandler(OpenNextTabFromHistory);
                historyContextMenuStrip.Items.AddRange(new ToolStripItem[] { sep, bt });
            }
        }

        private void OpenNextTabFromHistory(object sender, EventArgs e)
        {
            // Opens the tab used just before SelectedTab and reloads its current collection. It
            // marks the switch as coming from history, like NavigateBack does.
            TabDescriptor nT = TabsMRU.Find(SelectedTab).Next.Value;
            if (nT != null)
            {
                isTabSelectedFromHistory = true;
                if (nT.isGrouped) OldHistoryTreeNode.Expand();
                SelectedTab = nT;
                NewCurrentCollection(SelectedTab.CurrentHistory, true, false, false);
            }
        }
    }
}
