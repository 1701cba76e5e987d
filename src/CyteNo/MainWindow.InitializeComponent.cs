/*
 * Builds the main window's controls, menus and timers, wires their events and restores saved
 * settings.
 */
using App;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyteNo.Properties;

namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        /// <summary>
        /// Keeps only archive folders that still exist, and falls back to the default archive when
        /// none remain.
        /// </summary>
        private void InitializeComponent()
        {
            Activated += RestartFocusRedrawTimer;
            Deactivate += RestartFocusRedrawTimer;
            Padding thinMarginChunk = new Padding(10, 0, 0, 0);
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            frequentTreeNode = new CyteNo.HistoryTreeNode();
            recentTreeNode = new CyteNo.HistoryTreeNode();
            browseNetworkContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            browseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            autoCollapseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cmsTvFolder = new System.Windows.Forms.ContextMenuStrip(components);
            pasteToolStripMenuItemTV = new System.Windows.Forms.ToolStripMenuItem();
            editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            removeToolStripMenuItemTV = new System.Windows.Forms.ToolStripMenuItem();
            emptyRecycleBinToolStripMenuItemTV = new System.Windows.Forms.ToolStripMenuItem();
            upToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            downToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            mainToolbar = new TooltipToolStrip();
            visibleToolbarsContextMenu = new System.Windows.Forms.ContextMenuStrip();
            commandsBarToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            launchBarToolStipMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            MTNewDocument = new System.Windows.Forms.ToolStripDropDownButton();
            templatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            templatesToolStripDropDown = new System.Windows.Forms.ToolStripDropDownMenu();
            toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            addTemplatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            editTemplatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            backForwardClickTimer = new System.Windows.Forms.Timer(components);
            tsBack = new System.Windows.Forms.ToolStripButton();
            tsForward = new System.Windows.Forms.ToolStripButton();
            historyContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            locationBarToolStrip = new LocationBarTextBox();
            clearButton = new System.Windows.Forms.ToolStripButton();
            goButton = new System.Windows.Forms.ToolStripButton();
            itemsToolStripButton = new System.Windows.Forms.ToolStripDropDownButton();
            itemsToolStripDropdownMenu = new System.Windows.Forms.ToolStripDropDownMenu();
            panel2ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pasteToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sortByToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sortByToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            smartSortToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sortByToolStripDropDownMenu = new System.Windows.Forms.ToolStripDropDownMenu();
            toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            nameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            dateModifiedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            dateAccessedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            lookThroughFoldersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            lookThroughFoldersToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            selectAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            refreshToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            editFoldersInCurrentViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            editFoldersInCurrentViewToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            pinToSidebarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pinToSidebarToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            fileTypeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            newDocumentToolStripDropDownMenu = new System.Windows.Forms.ToolStripDropDownMenu();
            AppButton = new System.Windows.Forms.ToolStripDropDownButton();
            appMenuStrip = new System.Windows.Forms.ToolStripDropDownMenu();
            undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            tagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            commandsBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            launchBarToolStipMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ts1 = new System.Windows.Forms.ToolStripSeparator();
            helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            submitFeedbackToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ts2 = new System.Windows.Forms.ToolStripSeparator();
            exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            mainContainer = new System.Windows.Forms.SplitContainer();
            itemTilesFlowLayoutPanel = new ItemTilesPanel();
            ItemsScrollBar = new System.Windows.Forms.VScrollBar();
            tvFolders = new FolderTreeView();
            pinnedContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            pinCurrentItemsListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            browseFolderToPinToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            tagsContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            editTagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            addTagToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            addTagChainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            launchBar = new TooltipToolStrip();
            launchBarContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            unpinLaunchBarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            notifyIcon1 = new System.Windows.Forms.NotifyIcon(components);
            cmsNotifyIcon = new System.Windows.Forms.ContextMenuStrip(components);
            exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MainToolTip = new System.Windows.Forms.ToolTip(components);
            keyboardToolTip = new System.Windows.Forms.ToolTip(components);
            commandsToolbar = new TooltipToolStrip();
            completeButton = new System.Windows.Forms.ToolStripButton();
            DeleteButton = new System.Windows.Forms.ToolStripSplitButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            cutButton = new System.Windows.Forms.ToolStripSplitButton();
            copyButton = new System.Windows.Forms.ToolStripSplitButton();
            pasteButton = new System.Windows.Forms.ToolStripSplitButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            openButton = new System.Windows.Forms.ToolStripSplitButton();
            tagsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            emailButton = new System.Windows.Forms.ToolStripSplitButton();
            extractButton = new System.Windows.Forms.ToolStripSplitButton();
            propertiesButton = new System.Windows.Forms.ToolStripSplitButton();
            editAsNewItemButton = new System.Windows.Forms.ToolStripButton();
            restoreButton = new System.Windows.Forms.ToolStripButton();
            openOriginalLocation = new System.Windows.Forms.ToolStripButton();
            reminderToolStripButton = new System.Windows.Forms.ToolStripButton();
            statusText = new System.Windows.Forms.ToolStripButton();
            filterToolStripButton = new System.Windows.Forms.ToolStripButton();
            dragMenu = new DragContextMenu(components);
            tabsGroupingTimer = new System.Windows.Forms.Timer(components);
            nodeToolTipTimer = new System.Windows.Forms.Timer(components);
            tvFolderKeyboardTimer = new System.Windows.Forms.Timer(components);
            tvFolderClickTimer = new System.Windows.Forms.Timer(components);
            focusRedrawTimer = new System.Windows.Forms.Timer(components);
            drivesRefreshTimer = new System.Windows.Forms.Timer(components);
            previewBox = new PreviewBox(components);
            FilterPanel = new System.Windows.Forms.FlowLayoutPanel();
            fileTypesGeneralLabel = new System.Windows.Forms.Label();
            fileTypesListBox = new FileTypeListBox();
            fileTypesButton = new System.Windows.Forms.Button();
            showHiddenFilesCheckBox = new System.Windows.Forms.CheckBox();
            filterPanelCloseButton = new System.Windows.Forms.Button();
            remindersDataGridView = new System.Windows.Forms.DataGridView();
            itemNameDataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            reminderTimeDataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            tagDataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            eventidDataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            dataidDataGridViewColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            dismissButton = new System.Windows.Forms.Button();
            dismissAllButton = new System.Windows.Forms.Button();
            postponeButton = new System.Windows.Forms.Button();
            closeRemindersPanelButton = new System.Windows.Forms.Button();
            reminderButtonsFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            RemindersPanel = new System.Windows.Forms.FlowLayoutPanel();
            fileMenu = new FileMenu(components);
            folderDrop = new FolderDrop();
            notifyBox = new CyteNo.UserControls.NotificationBox();
            tvFoldersImageList = new System.Windows.Forms.ImageList();
            checkTagEventsTimer = new System.Timers.Timer(60000);
            Load += InitializeMainWindow;
            tvFolders.SuspendLayout();
            fileMenu.SuspendLayout();
            dragMenu.SuspendLayout();
            cmsTvFolder.SuspendLayout();
            mainToolbar.SuspendLayout();
            itemsToolStripDropdownMenu.SuspendLayout();
            panel2ContextMenuStrip.SuspendLayout();
            fileTypeContextMenuStrip.SuspendLayout();
            appMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(mainContainer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(remindersDataGridView)).BeginInit();
            itemTilesFlowLayoutPanel.SuspendLayout();
            mainContainer.Panel2.SuspendLayout();
            mainContainer.Panel1.SuspendLayout();
            mainContainer.SuspendLayout();
            FilterPanel.SuspendLayout();
            launchBarContextMenuStrip.SuspendLayout();
            cmsNotifyIcon.SuspendLayout();
            commandsToolbar.SuspendLayout();
            this.SuspendLayout();

            if(Settings.Default.Archive == null || Settings.Default.Archive.Collection == null || Settings.Default.Archive.Collection.Count == 0)
                Archive = DefaultArchive(); 
            else {
                List<DirInfo> dirsFound = new List<DirInfo>();
                bool existingDefaultPath = false;
                foreach(DirInfo dirInfo in Archive.Collection)
                {
                    if(Directory.Exists(dirInfo.Directory))
                    {
                        dirsFound.Add(dirInfo);
                        if(string.Equals(dirInfo.Directory, Archive.DefaultPath))
                            existingDefaultPath = true;
                    }
                }
                if(dirsFound.Count == 0)
                    Archive = DefaultArchive();
                else if(dirsFound.Count < Archive.Collection.Count)
                {
                    CollectionDescriptor cd = new CollectionDescriptor();
                    cd.Collection = dirsFound;
                    if(existingDefaultPath)
                        cd.DefaultPath = Archive.DefaultPath;
                    else
                        cd.DefaultPath = dirsFound[0].Directory;
                    Archive = cd;
                }
            }

            if(Settings.Default.Desk == null || Settings.Default.Desk.Collection == null || Settings.Default.Desk.Collection.Count == 0)
                Desk = DefaultDesk();

            browseNetworkContextMenuStrip.Items.Add(autoCollapseToolStripMenuItem);
            browseNetworkContextMenuStrip.Items.Add(browseToolStripMenuItem);
            //
            // browseNetworkContextMenuStrip
            //
            if(Commns.SystemRenderer)
                browseNetworkContextMenuStrip.RenderMode = ToolStripRenderMode.System;
            else
                browseNetworkContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            browseNetworkContextMenuStrip.Opened += OnBrowseNetworkMenuOpened;
            //
            // autoCollapseToolStripMenuItem
            //
            autoCollapseToolStripMenuItem.Text = UiStrings.AutoCollapse;
            autoCollapseToolStripMenuItem.Checked = !Settings.Default.DisksExpanded;
            autoCollapseToolStripMenuItem.CheckOnClick = true;
            autoCollapseToolStripMenuItem.Click += OnAutoCollapseToggled;
            //
            // browseToolStripMenuItem
            //
            browseToolStripMenuItem.Text = UiStrings.Browse;
            browseToolStripMenuItem.Click += ResetSelectionAfterFolderDialog;

            cmsTvFolder.Items.AddRange(new ToolStripItem[] {
            pasteToolStripMenuItemTV,
            editToolStripMenuItem,
            removeToolStripMenuItemTV,
            emptyRecycleBinToolStripMenuItemTV,
            upToolStripMenuItem,
            downToolStripMenuItem,
            propertiesToolStripMenuItem});
            if(Commns.SystemRenderer)
                cmsTvFolder.RenderMode = ToolStripRenderMode.System;
            else
                cmsTvFolder.Renderer = new Office2007Renderer.Office2007Renderer();
            cmsTvFolder.Opening += OnFolderContextMenuOpening;
            cmsTvFolder.Closed += OnFolderContextMenuClosed;
            //
            // pasteToolStripMenuItemTV
            //
            pasteToolStripMenuItemTV.Text = UiStrings.Paste;
            pasteToolStripMenuItemTV.Click += OnPasteClick;
            //
            // editToolStripMenuItem
            //
            editToolStripMenuItem.Text = UiStrings.EditDots;
            editToolStripMenuItem.Click += EditTagOrCollection;
            //
            // removeToolStripMenuItemTV
            //
            removeToolStripMenuItemTV.Text = UiStrings.Remove;
            removeToolStripMenuItemTV.Click += OnRemoveNodeClick;
            //
            // emptyRecycleBinToolStripMenuItemTV
            //
            emptyRecycleBinToolStripMenuItemTV.Click += OnEmptyRecycleBinClick;
            //
            // upToolStripMenuItem
            //
            upToolStripMenuItem.Text = UiStrings.MoveUp;
            upToolStripMenuItem.Click += OnMoveUpClick;
            //
            // downToolStripMenuItem
            //
            downToolStripMenuItem.Text = UiStrings.MoveDown;
            downToolStripMenuItem.Click += OnMoveDownClick;
            //
            // propertiesToolStripMenuItem
            //
            propertiesToolStripMenuItem.Text = UiStrings.Properties;
            propertiesToolStripMenuItem.Click += OnPasteInFolderWindowClick;

            visibleToolbarsContextMenu.Items.AddRange(new ToolStripMenuItem[] { commandsBarToolStripMenuItem1, launchBarToolStipMenuItem1 });
            //
            // visibleToolbarsContextMenu
            //
            if(Commns.SystemRenderer)
                visibleToolbarsContextMenu.RenderMode = ToolStripRenderMode.System;
            else
                visibleToolbarsContextMenu.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // commandsBarToolStripMenuItem1
            //
            commandsBarToolStripMenuItem1.Checked = Settings.Default.ContextToolbarVisible;
            commandsBarToolStripMenuItem1.Text = UiStrings.CommandsBar;
            commandsBarToolStripMenuItem1.CheckOnClick = true;
            commandsBarToolStripMenuItem1.Click += ToggleCommandsToolbar;
            //
            // launchBarToolStipMenuItem1
            //
            launchBarToolStipMenuItem1.Checked = Settings.Default.LaunchBarVisible;
            launchBarToolStipMenuItem1.Text = UiStrings.LaunchBar;
            launchBarToolStipMenuItem1.CheckOnClick = true;
            launchBarToolStipMenuItem1.Click += ToggleLaunchBar;
            commandsBarToolStripMenuItem1.Text = UiStrings.CommandsBar;

            //
            // mainToolbar
            //
            mainToolbar.AllowDrop = true;
            mainToolbar.GripStyle = ToolStripGripStyle.Hidden;
            mainToolbar.Items.AddRange(new ToolStripItem[] {
            MTNewDocument,
            tsBack, //go back
            tsForward,
            locationBarToolStrip,
            goButton,
            clearButton,
            itemsToolStripButton,
            AppButton});
            if(Commns.SystemRenderer)
                mainToolbar.RenderMode = ToolStripRenderMode.System;
            else
                mainToolbar.Renderer = new Office2007Renderer.Office2007Renderer();
            mainToolbar.TabStop = true;
            mainToolbar.Tooltip = MainToolTip;
            mainToolbar.MouseClick += ToolbarMouseClick;
            mainToolbar.SizeChanged += OnToolbarResize;
            //
            // MTNewDocument
            //
            MTNewDocument.Padding = new Padding(5, 0, 0, 0);
            MTNewDocument.Image = ImageResources.page;
            MTNewDocument.ImageTransparentColor = Color.Magenta;
            MTNewDocument.Text = UiStrings.New;
            MTNewDocument.ToolTipText = UiStrings.NewTooltip;
            MTNewDocument.DropDown = newDocumentToolStripDropDownMenu;
            newDocumentToolStripDropDownMenu.Renderer = Commns.SysMenuRenderer;
            newDocumentToolStripDropDownMenu.Opened += NewDocumentDropDownOpening;
            //
            // templatesToolStripMenuItem
            //
            templatesToolStripMenuItem.Text = UiStrings.Templates;
            templatesToolStripMenuItem.DropDown = templatesToolStripDropDown;
            templatesToolStripDropDown.Opening += OnTemplatesDropDownOpening;
            templatesToolStripDropDown.Renderer = Commns.SysMenuRenderer;
            //
            // addTemplatesToolStripMenuItem
            //
            addTemplatesToolStripMenuItem.Text = UiStrings.AddTemplate;
            addTemplatesToolStripMenuItem.Click += addTemplateButton_Click;
            //
            // editTemplatesToolStripMenuItem
            //
            editTemplatesToolStripMenuItem.Text = UiStrings.EditTemplates;
            editTemplatesToolStripMenuItem.Click += OnEditTemplatesClick;
            //
            // backForwardClickTimer
            //
            backForwardClickTimer.Interval = SystemInformation.MouseHoverTime;
            backForwardClickTimer.Tick += OnBackForwardHover;
            //
            // tsBack
            //
            tsBack.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsBack.Image = ImageResources.arrow_lefttab;
            tsBack.Margin = thinMarginChunk;
            tsBack.Click += OnBackButtonClick;
            tsBack.MouseDown += OnBackForwardMouseDown;
            tsBack.MouseLeave += OnBackForwardMouseLeave;
            tsBack.MouseUp += OnBackButtonMiddleClick;

            //
            // tsForward
            //
            tsForward.DisplayStyle = ToolStripItemDisplayStyle.Image;
            tsForward.Enabled = false;
            tsForward.Image = ImageResources.arrow_right;
            tsForward.Click += OnForwardButtonClick;
            tsForward.MouseDown += OnBackForwardMouseDown;
            tsForward.MouseLeave += OnBackForwardMouseLeave;
            tsForward.MouseUp += OnForwardButtonMiddleClick;
            //
            // historyContextMenuStrip
            //
            if(Commns.SystemRenderer)
                historyContextMenuStrip.RenderMode = ToolStripRenderMode.System;
            else
                historyContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // locationBarToolStrip
            //
            locationBarToolStrip.Margin = thinMarginChunk;
            locationBarToolStrip.BackColor = Commns.SidebarColor;
            locationBarToolStrip.ToolTipText = UiStrings.LocationBarTooltip;
            locationBarToolStrip.Enter += OnLocationBarEntered;
            locationBarToolStrip.KeyDown += OnLocationBarKeyDown;
            locationBarToolStrip.MouseDown += OnLocationBarMouseDown;
            locationBarToolStrip.MouseEnter += OnLocationBarMouseEnter;
            locationBarToolStrip.MouseLeave += OnLocationBarMouseLeave;
            locationBarToolStrip.GotFocus += OnLocationBarGotFocus;
            locationBarToolStrip.LostFocus += OnLocationBarLostFocus;
            RestoreLocationBar();
            //
            // goButton
            //
            goButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            goButton.Image = ImageResources.go;
            goButton.ImageAlign = ContentAlignment.MiddleCenter;
            goButton.ToolTipText = UiStrings.Go;
            goButton.Visible = false;
            goButton.Click += OnGoButtonClick;
            //
            // clearButton
            //
            clearButton.Checked = true;
            clearButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            clearButton.Image = ImageResources.notifyClose;
            clearButton.ImageAlign = ContentAlignment.MiddleCenter;
            clearButton.ToolTipText = UiStrings.ClearSearchText;
            clearButton.Visible = false;
            clearButton.Click += OnClearButtonClick;
            clearButton.VisibleChanged += OnToolbarResize;
            //
            // itemsToolStripButton
            //
            itemsToolStripButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            itemsToolStripButton.DropDown = itemsToolStripDropdownMenu;
            itemsToolStripButton.Image = ImageResources.folder_icon.ToBitmap();
            itemsToolStripButton.Margin = thinMarginChunk;
            itemsToolStripButton.Text = UiStrings.ItemsCapitalized;
            itemsToolStripButton.ToolTipText = UiStrings.ItemsList;

            itemsToolStripDropdownMenu.Items.AddRange(new ToolStripItem[] { pasteToolStripMenuItem, selectAllToolStripMenuItem, toolStripSeparator4, sortByToolStripMenuItem, lookThroughFoldersToolStripMenuItem, editFoldersInCurrentViewToolStripMenuItem, pinToSidebarToolStripMenuItem, toolStripSeparator5, refreshToolStripMenuItem });

            if(Commns.SystemRenderer)
                itemsToolStripDropdownMenu.RenderMode = ToolStripRenderMode.System;
            else
                itemsToolStripDropdownMenu.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // itemsToolStripDropdownMenu
            //
            itemsToolStripDropdownMenu.Opening += ItemsMenuOpening;
            //
            // panel2ContextMenuStrip
            //
            panel2ContextMenuStrip.Items.AddRange(new ToolStripItem[] { pasteToolStripMenuItem1, newToolStripMenuItem, selectAllToolStripMenuItem1, toolStripSeparator8, sortByToolStripMenuItem1, lookThroughFoldersToolStripMenuItem1, editFoldersInCurrentViewToolStripMenuItem1, pinToSidebarToolStripMenuItem1, toolStripSeparator9, refreshToolStripMenuItem1 });

            if (Commns.SystemRenderer)
                panel2ContextMenuStrip.RenderMode = ToolStripRenderMode.System;
            else
                panel2ContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            panel2ContextMenuStrip.Opening += ItemsMenuOpeningSecondary;
            //
            // pasteToolStripMenuItem
            //
            pasteToolStripMenuItem1.Text = pasteToolStripMenuItem.Text = UiStrings.Paste;
            pasteToolStripMenuItem.Click += OnPasteIntoViewClick;
            pasteToolStripMenuItem1.Click += OnPasteIntoViewClick;

            //
            // newToolStripMenuItem
            //
            newToolStripMenuItem.DropDown = newDocumentToolStripDropDownMenu;
            newToolStripMenuItem.Text = UiStrings.New;
            //
            // sortByToolStripMenuItem 
            //
            sortByToolStripDropDownMenu.Items.AddRange(new ToolStripItem[] { smartSortToolStripMenuItem, toolStripSeparator6, nameToolStripMenuItem, dateModifiedToolStripMenuItem, dateAccessedToolStripMenuItem, sizeToolStripMenuItem }); 

            if (Commns.SystemRenderer)
                sortByToolStripDropDownMenu.RenderMode = ToolStripRenderMode.System;
            else
                sortByToolStripDropDownMenu.Renderer = new Office2007Renderer.Office2007Renderer();

            sortByToolStripMenuItem.Text = sortByToolStripMenuItem1.Text = UiStrings.SortBy;
            sortByToolStripMenuItem.DropDown = sortByToolStripMenuItem1.DropDown = sortByToolStripDropDownMenu;
            smartSortToolStripMenuItem.Text = UiStrings.SmartSort;
            smartSortToolStripMenuItem.Click += OnSortSmartClick;
            nameToolStripMenuItem.Text = UiStrings.Name;
            nameToolStripMenuItem.Click += OnSortNameClick;
            dateModifiedToolStripMenuItem.Text = UiStrings.DateModified;
            dateModifiedToolStripMenuItem.Click += OnSortDateModifiedClick;
            dateAccessedToolStripMenuItem.Text = UiStrings.DateAccessed;
            dateAccessedToolStripMenuItem.Click += OnSortDateAccessedClick;
            sizeToolStripMenuItem.Text = UiStrings.Size;
            sizeToolStripMenuItem.Click += OnSortSizeClick;
            //
            // lookThroughFoldersToolStripMenuItem
            //
            lookThroughFoldersToolStripMenuItem1.Text = lookThroughFoldersToolStripMenuItem.Text = UiStrings.LookThroughSubfoldersCapitalized;
            lookThroughFoldersToolStripMenuItem.Click += LookThroughFoldersClick;
            lookThroughFoldersToolStripMenuItem1.Click += LookThroughFoldersClick;

            //
            // selectAllToolStripMenuItem
            //
            selectAllToolStripMenuItem.Click += SelectOrDeselectAllClick;
            selectAllToolStripMenuItem1.Click += SelectOrDeselectAllClick;
            //
            // refreshToolStripMenuItem
            //
            refreshToolStripMenuItem1.Text = refreshToolStripMenuItem.Text = UiStrings.Refresh;
            refreshToolStripMenuItem.Click += OnRefreshClick;
            refreshToolStripMenuItem1.Click += OnRefreshClick;
            //
            // editFoldersInCurrentViewToolStripMenuItem
            //
            editFoldersInCurrentViewToolStripMenuItem1.Text = editFoldersInCurrentViewToolStripMenuItem.Text = UiStrings.EditItemsListDots;
            editFoldersInCurrentViewToolStripMenuItem.Click += EditCollectionClick;
            editFoldersInCurrentViewToolStripMenuItem1.Click += EditCollectionClick;
            //
            // pinToSidebarToolStripMenuItem
            //
            pinToSidebarToolStripMenuItem1.Text = pinToSidebarToolStripMenuItem.Text = UiStrings.PinToSidebar;
            pinToSidebarToolStripMenuItem.Click += OnPinnedItemClick;
            pinToSidebarToolStripMenuItem1.Click += OnPinnedItemClick;
            //
            // AppButton
            //
            AppButton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            AppButton.DropDown = appMenuStrip;
            AppButton.Image = ImageResources.application;
            AppButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            AppButton.Margin = thinMarginChunk;
            AppButton.ToolTipText = UiStrings.Application;
            AppButton.Text = UiStrings.App;

            appMenuStrip.Items.AddRange(new ToolStripItem[] { undoToolStripMenuItem, toolStripSeparator7, tagsToolStripMenuItem, commandsBarToolStripMenuItem, launchBarToolStipMenuItem, optionsToolStripMenuItem, ts1, submitFeedbackToolStripMenuItem, helpToolStripMenuItem, aboutToolStripMenuItem, ts2, exitToolStripMenuItem1 });

            if (Commns.SystemRenderer)
                appMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            else
                appMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // appMenuStrip
            //
            appMenuStrip.Opened += UndoMenuOpening;
            //
            // undoToolStripMenuItem
            //
            undoToolStripMenuItem.Text = UiStrings.Undo;
            undoToolStripMenuItem.Click += UndoClick;
            //
            // tagsToolStripMenuItem
            //
            tagsToolStripMenuItem.Text = UiStrings.Tags + new string(' ', 3) + '►';
            tagsToolStripMenuItem.Click += TagsClick;
            //
            // commandsBarToolStripMenuItem
            //
            commandsBarToolStripMenuItem.Checked = Settings.Default.ContextToolbarVisible;
            commandsBarToolStripMenuItem.CheckOnClick = true;
            commandsBarToolStripMenuItem.Text = UiStrings.CommandsBar;
            commandsBarToolStripMenuItem.Click += ToggleCommandsToolbar;
            //
            // launchBarToolStipMenuItem
            //
            launchBarToolStipMenuItem.Checked = Settings.Default.LaunchBarVisible;
            launchBarToolStipMenuItem.CheckOnClick = true;
            launchBarToolStipMenuItem.Text = UiStrings.LaunchBar;
            launchBarToolStipMenuItem.Click += ToggleLaunchBar;
            //
            // optionsToolStripMenuItem
            //
            optionsToolStripMenuItem.Text = UiStrings.OptionsDots;
            optionsToolStripMenuItem.Click += OnOptionsClick;
            //
            // submitFeedbackToolStripMenuItem
            //
            submitFeedbackToolStripMenuItem.Text = UiStrings.SubmitFeedback;
            submitFeedbackToolStripMenuItem.Click += OnSubmitFeedbackClick;
            //
            // helpToolStripMenuItem
            //
            helpToolStripMenuItem.Text = UiStrings.Help;
            helpToolStripMenuItem.Click += OnHelpClick;
            //
            // aboutToolStripMenuItem
            //
            aboutToolStripMenuItem.Text = UiStrings.AboutWindowTitle.Replace(UiStrings.AboutWindowTitle.Split(' ').Last(), string.Empty);
            aboutToolStripMenuItem.Click += OnAboutClick;
            //
            // exitToolStripMenuItem1
            //
            exitToolStripMenuItem1.Text = UiStrings.Exit;
            exitToolStripMenuItem1.Click += OnAppMenuExitClick;
            //
            // mainContainer
            //
            mainContainer.AllowDrop = true;
            mainContainer.BackColor = Commns.MouseOverColor;
            mainContainer.Dock = DockStyle.Fill;
            mainContainer.FixedPanel = FixedPanel.Panel1;
            //
            // mainContainer.Panel1
            //
            mainContainer.Panel1.AutoScroll = true;
            mainContainer.Panel1.AllowDrop = true;
            mainContainer.Panel1.BackColor = SystemColors.Control;
            mainContainer.Panel1.Controls.AddRange(new Control[] { tvFolders, launchBar });
            mainContainer.Panel1MinSize = 100;
            //
            // mainContainer.Panel2
            //
            mainContainer.Panel2.Controls.AddRange(new Control[] { itemTilesFlowLayoutPanel, folderDrop, ItemsScrollBar, notifyBox, FilterPanel, RemindersPanel });
            mainContainer.Panel2.BackColor = SystemColors.ControlDarkDark;

            mainContainer.Panel2.ContextMenuStrip = panel2ContextMenuStrip; // So that we get our custom context menu strip instead of that of the vscrollbar
            mainContainer.Panel2.AllowDrop = true;
            mainContainer.Panel2.Padding = new Padding(0, 0, 0, 0);

            mainContainer.Panel2.SizeChanged += OnResizeLayout;
            mainContainer.Panel2.DragEnter += HandleDragEnter;
            mainContainer.Panel2.DragOver += HandleDragOver;
            mainContainer.Panel2.DragDrop += HandleDragDrop;
            mainContainer.Panel2.QueryContinueDrag += new QueryContinueDragEventHandler(Handlers.HandleQueryContinueDrag);
            mainContainer.Panel2.DragLeave += HideFolderDrop;
            mainContainer.Panel2.Enter += RestartFocusRedrawTimer;
            mainContainer.Panel2.Leave += RestartFocusRedrawTimer;
            mainContainer.Panel2.MouseClick += ClearSelectionClick;
            mainContainer.Panel2MinSize = 200;
            mainContainer.Size = new Size(938, 223);
            mainContainer.SplitterDistance = (int)(Settings.Default.SplitterPosition * Commns.DpiXratio);
            mainContainer.SplitterMoved += MainSplitterMoved;
            mainContainer.MouseUp += ItemsPanelMouseUp;
            //
            // itemTilesFlowLayoutPanel
            //
            itemTilesFlowLayoutPanel.AutoSize = true;
            itemTilesFlowLayoutPanel.AutoScroll = false;
            itemTilesFlowLayoutPanel.FlowDirection = FlowDirection.TopDown;
            itemTilesFlowLayoutPanel.Paint += PaintPanelBackground;
            //
            // ItemsScrollBar
            //
            ItemsScrollBar.Dock = DockStyle.Right;
            ItemsScrollBar.Visible = false;
            ItemsScrollBar.ValueChanged += OnItemsScrollBarValueChanged;
            ItemsScrollBar.VisibleChanged += ItemsScrollBarVisibleChanged;
            //
            // collections
            //
            bookmarksCollection = new CollectionDescriptor()
            {
                Type = CollectionType.Normal,
                Tags = new List<long> { 0L },
                SortType = SortTypes.SmartSort,
                Name = UiStrings.Bookmarks
            };
            templatesCollection = new CollectionDescriptor()
            {
                Type = CollectionType.Normal,
                Tags = new List<long> { 1L },
                SortType = SortTypes.SmartSort,
                Name = UiStrings.Templates
            };
            recycleCollection = new CollectionDescriptor()
            {
                Type = CollectionType.Recycle,
                SortType = SortTypes.SmartSort,
                Name = UiStrings.RecycleBin
            };
            frequentCollection = new CollectionDescriptor()
            {
                Type = CollectionType.Frequent,
                SortType = SortTypes.SmartSort,
                Name = UiStrings.Frequent
            };
            recentCollection = new CollectionDescriptor()
            {
                Type = CollectionType.Recent,
                SortType = SortTypes.SmartSort,
                Name = UiStrings.Recent
            };
            //
            // tvFolders
            //
            tvFolders.AllowDrop = true;
            tvFolders.BackColor = Commns.SidebarColor;
            tvFolders.Dock = DockStyle.Fill;
            tvFolders.FullRowSelect = true;
            tvFolders.HideSelection = false;
            tvFolders.HotTracking = true;
            tvFolders.ItemHeight = (int)(tvFolders.ItemHeight * Settings.Default.ItemSpacing);
            tvFolders.LineColor = SystemColors.ControlLight;
            tvFolders.BorderStyle = BorderStyle.None;
            tvFolders.ImageList = tvFoldersImageList;
            tvFolders.ShowNodeToolTips = false;
            tvFolders.ShowLines = false;

            tvFolders.AfterSelect += OnFoldersAfterSelect;
            tvFolders.BeforeSelect += OnFoldersBeforeSelect;

            tvFolders.BeforeCollapse += OnFoldersBeforeCollapse;
            tvFolders.AfterCollapse += OnFoldersAfterCollapse;
            tvFolders.AfterExpand += OnFoldersAfterExpand;
            tvFolders.BeforeExpand += OnFoldersBeforeExpand;

            tvFolders.NodeMouseClick += OnFoldersNodeMouseClick;
            tvFolders.DragDrop += OnFoldersDragDrop;
            tvFolders.DragEnter += OnFoldersDragEnter;
            tvFolders.DragOver += OnFoldersDragOver;
            tvFolders.DragLeave += OnFoldersDragLeave;
            tvFolders.GotFocus += FocusActivePanel;
            tvFolders.Leave += OnFolderSelectionSettled;
            tvFolders.KeyDown += OnFolderKeyDown;
            tvFolders.KeyUp += OnFolderKeyUp;
            tvFolders.KeyPress += OnFolderKeyPress;
            tvFolders.MouseMove += OnFolderMouseMove;
            tvFolders.MouseEnter += OnItemsMouseLeave;
            tvFolders.MouseLeave += OnFolderMouseLeave;
            tvFolders.MouseUp += TreeMouseUp;
            //
            // pinnedContextMenuStrip
            //
            pinnedContextMenuStrip.Items.AddRange(new ToolStripItem[] { pinCurrentItemsListToolStripMenuItem, browseFolderToPinToolStripMenuItem });

            if (Commns.SystemRenderer)
                pinnedContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            else
                pinnedContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            pinnedContextMenuStrip.Opening += PinMenuOpening;
            //
            // pinCurrentItemsListToolStripMenuItem
            //
            pinCurrentItemsListToolStripMenuItem.Text = UiStrings.PinCurrentItemsList;
            pinCurrentItemsListToolStripMenuItem.Click += OnPinnedItemClick;
            //
            // tagsContextMenuStrip
            //
            tagsContextMenuStrip.Items.AddRange(new ToolStripItem[] { editTagsToolStripMenuItem, addTagToolStripMenuItem, addTagChainToolStripMenuItem });
            if (Commns.SystemRenderer)
                tagsContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            else
                tagsContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // editTagsToolStripMenuItem
            //
            editTagsToolStripMenuItem.Text = UiStrings.EditDots;
            editTagsToolStripMenuItem.Click += ManageTagsClick;
            //
            // addTagToolStripMenuItem
            //
            addTagToolStripMenuItem.Text = UiStrings.Add;
            addTagToolStripMenuItem.Click += NewTagClick;
            //
            // addTagChainToolStripMenuItem
            //
            addTagChainToolStripMenuItem.Text = UiStrings.AddTagChain + new string(' ', 3) + '►';
            addTagChainToolStripMenuItem.Click += AddTagsClick;
            //
            // browseFolderToPinToolStripMenuItem
            //
            browseFolderToPinToolStripMenuItem.Text = UiStrings.BrowseToPin;
            browseFolderToPinToolStripMenuItem.Click += BrowseFolderClick;

            //
            // launchBar
            //
            launchBar.AllowDrop = true;
            launchBar.Dock = DockStyle.Bottom;
            launchBar.GripStyle = ToolStripGripStyle.Hidden;
            launchBar.TabStop = false;
            launchBar.Tooltip = MainToolTip;
            launchBar.DragDrop += OnLaunchBarDragDrop;
            launchBar.DragOver += OnLaunchBarDragOver;
            launchBar.MouseEnter += OnItemsMouseLeave;
            launchBar.MouseClick += LaunchBarMouseDown;
            launchBar.Renderer = Commns.SysMenuRenderer;
            launchBar.Visible = Settings.Default.LaunchBarVisible;
            //
            // launchBarContextMenuStrip
            //
            launchBarContextMenuStrip.Items.AddRange(new ToolStripItem[] { unpinLaunchBarToolStripMenuItem });
            launchBarContextMenuStrip.Renderer = new Office2007Renderer.Office2007Renderer();
            // 
            // unpinLaunchBarToolStripMenuItem
            // 
            unpinLaunchBarToolStripMenuItem.Text = UiStrings.UnpinFromLaunchBar;
            unpinLaunchBarToolStripMenuItem.Click += LastShortcutClick;

            //
            // notifyIcon1
            //
            notifyIcon1.ContextMenuStrip = cmsNotifyIcon;
            notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            notifyIcon1.Text = "Desk and Archive";
            notifyIcon1.Visible = Settings.Default.NotifyIconVisible;
            notifyIcon1.MouseUp += RestoreOnLeftClick;

            cmsNotifyIcon.Items.AddRange(new ToolStripItem[] { exitToolStripMenuItem });
            //
            // cmsNotifyIcon
            //
            if(Commns.SystemRenderer)
                cmsNotifyIcon.RenderMode = ToolStripRenderMode.System;
            else
                cmsNotifyIcon.Renderer = new Office2007Renderer.Office2007Renderer();
            //
            // exitToolStripMenuItem
            //
            exitToolStripMenuItem.Text = UiStrings.Exit;
            exitToolStripMenuItem.Click += OnExitClick;

            //
            // commandsToolbar
            //
            commandsToolbar.AllowDrop = true;
            commandsToolbar.ContextMenuStrip = visibleToolbarsContextMenu;
            commandsToolbar.GripStyle = ToolStripGripStyle.Hidden;
            commandsToolbar.Items.AddRange(new ToolStripItem[] {
            extractButton,
            completeButton,
            DeleteButton,
            emailButton,
            toolStripSeparator2,
            cutButton,
            copyButton,
            pasteButton,
            toolStripSeparator3,
            openButton,
            tagsToolStripDropDownButton,
            propertiesButton,
            editAsNewItemButton,
            restoreButton,
            openOriginalLocation});
            if(Settings.Default.ContextToolbarVisible)
                commandsToolbar.Items.AddRange(new ToolStripItem[] { filterToolStripButton, reminderToolStripButton, statusText });
            else
            {
                int sft = commandsToolbar.Items.Add(statusText);
                int fiosft = mainToolbar.Items.Add(filterToolStripButton);
                int rmstft = mainToolbar.Items.Add(reminderToolStripButton);
            }

            if (Commns.SystemRenderer)
                commandsToolbar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            else
                commandsToolbar.Renderer = new Office2007Renderer.Office2007Renderer();
            commandsToolbar.Tooltip = MainToolTip;
            commandsToolbar.Visible = Settings.Default.ContextToolbarVisible;
            //
            // completeButton
            //
            completeButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            completeButton.Enabled = false;
            completeButton.Margin = thinMarginChunk;
            completeButton.Text = UiStrings.Complete;
            completeButton.ToolTipText = UiStrings.ArchiveTooltip;
            completeButton.Click += ArchiveClick;
            //
            // DeleteButton
            //
            DeleteButton.Margin = thinMarginChunk;
            DeleteButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            DeleteButton.DropDown = fileMenu.deleteToolStripDropDown;
            DeleteButton.Enabled = false;
            DeleteButton.Text = UiStrings.Delete;
            DeleteButton.ToolTipText = UiStrings.DeleteToolTip;
            DeleteButton.ButtonClick += DeleteClick;
            //
            // cutButton
            //
            cutButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            cutButton.DropDown = fileMenu.cutToolStripDropDown;
            cutButton.Enabled = false;
            cutButton.Margin = thinMarginChunk;
            cutButton.Text = UiStrings.Cut;
            cutButton.ToolTipText = UiStrings.CutToolTip;
            cutButton.ButtonClick += CutClick;
            //
            // copyButton
            //
            copyButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            copyButton.DropDown = fileMenu.copyToolStripDropDown;
            copyButton.Enabled = false;
            copyButton.Margin = thinMarginChunk;
            copyButton.Text = UiStrings.Copy;
            copyButton.ToolTipText = UiStrings.CopyToolTip;
            copyButton.ButtonClick += CopyClick;
            //
            // pasteButton
            //
            pasteButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            pasteButton.DropDown = fileMenu.pasteContextMenuStrip;
            pasteButton.Enabled = false;
            pasteButton.Margin = thinMarginChunk;
            pasteButton.Text = UiStrings.Paste;
            pasteButton.ButtonClick += PasteClick;
            //
            // openButton
            //
            openButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            openButton.DropDown = fileMenu.openToolStripDropDown;
            openButton.Enabled = false;
            openButton.Margin = thinMarginChunk;
            openButton.Text = UiStrings.Open;
            openButton.ToolTipText = UiStrings.OpenTooltip;
            openButton.ButtonClick += OpenClick;
            //
            // tagsToolStripDropDownButton
            //
            tagsToolStripDropDownButton.Enabled = false;
            tagsToolStripDropDownButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            tagsToolStripDropDownButton.DropDown = fileMenu.tagsToolStripDropDown;
            tagsToolStripDropDownButton.Text = UiStrings.Tags;
            //
            // emailButton
            //
            emailButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            emailButton.DropDown = fileMenu.sendToolStripDropDown;
            emailButton.Enabled = false;
            emailButton.Margin = thinMarginChunk;
            emailButton.Text = UiStrings.Send;
            emailButton.ToolTipText = UiStrings.SendTooltip;
            emailButton.ButtonClick += EmailClick;
            //
            // extractButton
            //
            extractButton.DropDown = fileMenu.extractToolStripDropDown;
            extractButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            extractButton.Margin = thinMarginChunk;
            extractButton.Visible = false;
            UpdateExtractButtonText();
            extractButton.ToolTipText = UiStrings.ExtractHereTooltip;
            extractButton.ButtonClick += ExtractClick;
            //
            // propertiesButton
            //
            propertiesButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            propertiesButton.DropDown = fileMenu.propertiesToolStripDropDown;
            propertiesButton.Enabled = false;
            propertiesButton.Margin = thinMarginChunk;
            propertiesButton.Text = UiStrings.Properties;
            propertiesButton.ToolTipText = UiStrings.PropertiesTooltip;
            propertiesButton.ButtonClick += ShowPropertiesClick;
            //
            // editAsNewItemButton
            //
            editAsNewItemButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            editAsNewItemButton.Margin = thinMarginChunk;
            editAsNewItemButton.Text = UiStrings.EditAsNewFile;
            editAsNewItemButton.ToolTipText = UiStrings.EditAsNewFileTooltip;
            editAsNewItemButton.Enabled = false;
            editAsNewItemButton.Click += OpenItemClick;
            //
            // restoreButton
            //
            restoreButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            restoreButton.Margin = thinMarginChunk;
            restoreButton.Text = UiStrings.Restore;
            restoreButton.ToolTipText = UiStrings.RestoreTooltip;
            restoreButton.Visible = false; //initial state;
            restoreButton.Click += RestoreClick;

            //
            // openOriginalLocation
            //
            openOriginalLocation.DisplayStyle = ToolStripItemDisplayStyle.Text;
            openOriginalLocation.Margin = thinMarginChunk;
            openOriginalLocation.Text = UiStrings.OpenOriginalLocation;
            if(Environment.OSVersion.Version.Major < 6)
                openOriginalLocation.Text = '"' + openOriginalLocation.Text + '"';
            openOriginalLocation.ToolTipText = UiStrings.OpenOriginalLocationTooltip;
            openOriginalLocation.Click += OpenOriginalLocationClick;
            openOriginalLocation.Visible = false; //initial state;
            //
            // statusText
            //
            statusText.Alignment = ToolStripItemAlignment.Right;
            statusText.AutoToolTip = false;
            statusText.DisplayStyle = ToolStripItemDisplayStyle.Text;
            statusText.Click += OnSelectAllClick;
            //
            // reminderToolStripButton
            //
            reminderToolStripButton.Alignment = ToolStripItemAlignment.Right;
            reminderToolStripButton.Image = ImageResources.reminder;
            reminderToolStripButton.ToolTipText = UiStrings.ShowReminders;
            reminderToolStripButton.Visible = false;
            reminderToolStripButton.Click += OnToggleRemindersClick;
            //
            // filterToolStripButton
            //
            filterToolStripButton.Alignment = ToolStripItemAlignment.Right;
            filterToolStripButton.Image = ImageResources.filter;
            filterToolStripButton.Padding = new Padding(0, 0, 5, 0);
            filterToolStripButton.ToolTipText = UiStrings.ShowFilterPanel;
            filterToolStripButton.Click += ToggleFilterPanel;

            // 
            // fileTypesGeneralLabel
            // 
            fileTypesGeneralLabel.AutoSize = true;
            fileTypesGeneralLabel.Dock = DockStyle.Bottom; 
            fileTypesGeneralLabel.Text = UiStrings.SelectGeneralItemType;
            // 
            // fileTypesListBox
            // 
            fileTypesListBox.BorderStyle = BorderStyle.Fixed3D;
            fileTypesListBox.Dock = DockStyle.Fill;
            fileTypesListBox.AllowDrop = true;
            fileTypesListBox.Leave += ResetFileTypesKeyboardNavigation;
            fileTypesListBox.Margin = new Padding(0, 0, 0, 0);
            fileTypesListBox.SelectedIndexChanged += OnFileTypeSelectionChanged;
            fileTypesListBox.LostFocus += HideFilterPanelOnLostFocus;
            // 
            // fileTypesButton
            // 
            fileTypesButton.AutoSize = true;
            fileTypesButton.AllowDrop = true;
            fileTypesButton.Dock = DockStyle.Fill;
            fileTypesButton.Margin = new Padding(0, 10, 0, 0);
            fileTypesButton.Click += OnFileTypesButtonClick;
            fileTypesButton.LostFocus += HideFilterPanelOnLostFocus;
            //
            // fileTypeContextMenuStrip
            //
            fileTypeContextMenuStrip.Renderer = Commns.SysMenuRenderer;
            fileTypeContextMenuStrip.Closed += OnFileTypesMenuRefresh;
            // 
            // showHiddenFilesCheckBox
            // 
            showHiddenFilesCheckBox.Padding = new Padding(0, 10, 0, 0);
            showHiddenFilesCheckBox.AutoSize = true;
            showHiddenFilesCheckBox.Checked = Settings.Default.Hidden;
            showHiddenFilesCheckBox.Text = UiStrings.AlwaysShowHidden;
            showHiddenFilesCheckBox.CheckedChanged += OnShowHiddenFilesCheckedChanged;
            showHiddenFilesCheckBox.LostFocus += HideFilterPanelOnLostFocus;
            // 
            // filterPanelCloseButton
            // 
            filterPanelCloseButton.AutoSize = true;
            filterPanelCloseButton.Dock = DockStyle.Right;
            filterPanelCloseButton.Margin = new Padding(0, 15, 0, 0);
            filterPanelCloseButton.Text = UiStrings.Close;
            filterPanelCloseButton.Click += OnFilterPanelCloseClick;
            // 
            // FilterPanel
            // 
            FilterPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            FilterPanel.AutoSize = true;
            FilterPanel.AutoScroll = true;
            FilterPanel.BackColor = SystemColors.Control;
            FilterPanel.BorderStyle = BorderStyle.FixedSingle;
            FilterPanel.Controls.AddRange(new Control[] { fileTypesGeneralLabel, fileTypesListBox, fileTypesButton, showHiddenFilesCheckBox, filterPanelCloseButton });
            FilterPanel.FlowDirection = FlowDirection.TopDown;
            FilterPanel.MaximumSize = new Size(250, 800);
            FilterPanel.Padding = new Padding(10);
            FilterPanel.Visible = false;
            FilterPanel.LostFocus += HideFilterPanelOnLostFocus;
            FilterPanel.VisibleChanged += OnFilterPanelVisibleChanged;
            
            // 
            // remindersDataGridView
            // 
            remindersDataGridView.AllowUserToAddRows = false;
            remindersDataGridView.AllowUserToDeleteRows = false;
            remindersDataGridView.AllowUserToResizeColumns = false;
            remindersDataGridView.AllowUserToResizeRows = false;
            remindersDataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            remindersDataGridView.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            remindersDataGridView.ColumnHeadersHeight = SystemFonts.DefaultFont.Height * 2;
            remindersDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            remindersDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.itemNameDataGridViewColumn,
            this.reminderTimeDataGridViewColumn,
            this.tagDataGridViewColumn,
            this.eventidDataGridViewColumn,
            this.dataidDataGridViewColumn });
            remindersDataGridView.EditMode = DataGridViewEditMode.EditOnEnter;
            remindersDataGridView.Size = new Size(400, 300);
            remindersDataGridView.RowHeadersVisible = false;
            remindersDataGridView.TabIndex = 0;
            remindersDataGridView.CellDoubleClick += OpenSelectedReminderItem;
            remindersDataGridView.SelectionChanged += SelectReminderRows;
            //
            // itemNameDataGridViewColumn
            //
            itemNameDataGridViewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            itemNameDataGridViewColumn.HeaderText = UiStrings.Item;
            itemNameDataGridViewColumn.MinimumWidth = 150;
            itemNameDataGridViewColumn.ReadOnly = true;
            //
            // reminderTimeDataGridViewColumn
            //
            reminderTimeDataGridViewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            reminderTimeDataGridViewColumn.HeaderText = UiStrings.Time;
            reminderTimeDataGridViewColumn.ReadOnly = true;
            //
            // tagDataGridViewColumn
            //
            tagDataGridViewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            tagDataGridViewColumn.HeaderText = UiStrings.Tag;
            tagDataGridViewColumn.ReadOnly = true;
            //
            // eventidDataGridViewColumn
            //
            eventidDataGridViewColumn.Visible = false;
            //
            // dataidDataGridViewColumn
            //
            dataidDataGridViewColumn.Visible = false;
            // 
            // dismissButton
            // 
            dismissButton.AutoSize = true;
            dismissButton.Dock = DockStyle.Right;
            dismissButton.Text = UiStrings.Clear;
            dismissButton.Click += DismissSelectedReminder;
            dismissButton.LostFocus += HideRemindersPanelOnLostFocus;
            // 
            // dismissAllButton
            // 
            dismissAllButton.AutoSize = true;
            dismissAllButton.Dock = DockStyle.Right;
            dismissAllButton.Text = UiStrings.ClearAll;
            dismissAllButton.Click += DismissAllReminders;
            dismissAllButton.LostFocus += HideRemindersPanelOnLostFocus;
            // 
            // postponeButton
            // 
            postponeButton.AutoSize = true;
            postponeButton.Dock = DockStyle.Right;
            postponeButton.Text = UiStrings.Postpone;
            postponeButton.Click += ShowReminderLocation;
            postponeButton.LostFocus += HideRemindersPanelOnLostFocus;
            // 
            // reminderButtonsFlowLayoutPanel
            // 
            reminderButtonsFlowLayoutPanel.AutoSize = true;
            reminderButtonsFlowLayoutPanel.Anchor = AnchorStyles.Right;
            reminderButtonsFlowLayoutPanel.Dock = DockStyle.Right;
            reminderButtonsFlowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
            reminderButtonsFlowLayoutPanel.Padding = new Padding(0, 0, 0, 10);
            reminderButtonsFlowLayoutPanel.Controls.AddRange(new Control[] { dismissAllButton, dismissButton, postponeButton });
            // 
            // closeRemindersPanelButton
            // 
            closeRemindersPanelButton.AutoSize = true;
            closeRemindersPanelButton.Dock = DockStyle.Right;
            closeRemindersPanelButton.Text = UiStrings.Close;
            closeRemindersPanelButton.Click += OnHideRemindersClick;
            closeRemindersPanelButton.LostFocus += HideRemindersPanelOnLostFocus;
            // 
            // RemindersPanel
            // 
            RemindersPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            RemindersPanel.AutoSize = true;
            RemindersPanel.BackColor = SystemColors.Control;
            RemindersPanel.BorderStyle = BorderStyle.FixedSingle;
            RemindersPanel.Controls.AddRange(new Control[] { remindersDataGridView, reminderButtonsFlowLayoutPanel, closeRemindersPanelButton });
            RemindersPanel.FlowDirection = FlowDirection.TopDown;
            RemindersPanel.MaximumSize = new Size(500, 700);
            RemindersPanel.Padding = new Padding(10);
            RemindersPanel.Size = new Size(0, 0);
            RemindersPanel.Visible = false;
            RemindersPanel.LostFocus += HideRemindersPanelOnLostFocus;
            RemindersPanel.VisibleChanged += OnRemindersPanelVisibleChanged;
            // 
            // tabsGroupingTimer
            //
            tabsGroupingTimer.Interval = 100000;
            tabsGroupingTimer.Tick += RefreshTabGrouping;
            //
            // nodeToolTipTimer
            //
            nodeToolTipTimer.Interval = SystemInformation.MouseHoverTime;
            nodeToolTipTimer.Tick += OnToolTipTimerTick;

            //
            // tvFolderClickTimer
            // 
            tvFolderClickTimer.Interval = 10;
            tvFolderClickTimer.Tick += OnFolderClickTimerTick;

            //
            // tvFolderKeyboardTimer
            // 
            tvFolderKeyboardTimer.Interval = SystemInformation.MouseHoverTime * 2;
            tvFolderKeyboardTimer.Tick += OnFolderKeyboardTimerTick;

            //
            // focusRedrawTimer
            // 
            focusRedrawTimer.Interval = 150;
            focusRedrawTimer.Tick += FocusRedrawTimerTick;

            //
            // drivesRefreshTimer
            // 
            drivesRefreshTimer.Interval = 100;
            drivesRefreshTimer.Tick += DrivesRefreshTick;
            //
            // folderDrop
            // 
            folderDrop.Visible = false;
            //
            // notifyBox
            // 
            notifyBox.BackColor = SystemColors.Control;
            notifyBox.Visible = false;
            notifyBox.AfterHide += HandleItemsLayout;
            //
            // tvFoldersImageList
            //  
            tvFoldersImageList.ColorDepth = ColorDepth.Depth32Bit;
            tvFoldersImageList.ImageSize = new Size(16, 16);
            tvFoldersImageList.Images.AddRange(new Image[] {
            ImageResources.folder, // 0 
            ImageResources.disk, // 1
            ImageResources.archive, // 2
            ImageResources.recent, // 3
            ImageResources.recycle, // 4
            ImageResources.frequency, // 5
            ImageResources.items, // 6
            ImageResources.bookmarks, // 7
            ImageResources.desk, // 8
            ImageResources.cd, // 9
            ImageResources.network, // 10
            ImageResources.share, // 11
            ImageResources.usb, // 12
            ImageResources.folder_up, // 13
            ImageResources.folderLook, // 14
            ImageResources.page2, // 15
            ImageResources.calendar, // 16
            ImageResources.pin, // 17
            ImageResources.contextual, // 18
            ImageResources.old, // 19
            ImageResources.bullet, // 20
            ImageResources.tag}); // 21

            //
            // checkTagEventsTimer
            // 
            checkTagEventsTimer.Elapsed += OnCheckTagEventsElapsed;
            //
            // MainWindow
            //
            this.AllowDrop = true;
            this.Controls.AddRange(new Control[] { mainContainer, commandsToolbar, mainToolbar });
            this.Icon = this.notifyIcon1.Icon;
            if(Settings.Default.Location.X + Settings.Default.Size.Width <= Screen.FromControl(this).Bounds.Width
                && Settings.Default.Location.Y + Settings.Default.Size.Height <= Screen.FromControl(this).Bounds.Height
                && Settings.Default.Location.X > 0 && Settings.Default.Location.Y > 0)
            {
                this.Location = Settings.Default.Location;
                this.Size = Settings.Default.Size;
            }
            if(Settings.Default.NotifyIconVisible)
                this.ShowInTaskbar = !Settings.Default.HideWhenMinimized;
            this.KeyPreview = true;
            this.MinimumSize = new Size(800, 450);
            if(Settings.Default.Desk != null && Settings.Default.Desk.Name != null)
                this.Text = Settings.Default.Desk.Name;
            this.DeviceChanged += OnDevicesChanged;
            FormClosed += CompactDatabaseOnClose;
            this.KeyDown += MainWindow_KeyDown;
            this.KeyPress += OnWindowKeyPress;
            this.LocationChanged += OnMoveSaveLocation;
            Shown += OnWindowShown;
            if(Settings.Default.Max)
                this.WindowState = FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(remindersDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(mainContainer)).EndInit();
            tvFolders.ResumeLayout(false);
            cmsTvFolder.ResumeLayout(false);
            mainToolbar.ResumeLayout(false);
            fileMenu.ResumeLayout(false);
            dragMenu.ResumeLayout(false);
            itemsToolStripDropdownMenu.ResumeLayout(false);
            panel2ContextMenuStrip.ResumeLayout(false);
            fileTypeContextMenuStrip.ResumeLayout(false);
            appMenuStrip.ResumeLayout(false);
            itemTilesFlowLayoutPanel.ResumeLayout(false);
            mainContainer.Panel1.ResumeLayout(false);
            mainContainer.Panel2.ResumeLayout(false);
            mainContainer.ResumeLayout(false);
            FilterPanel.ResumeLayout(false);
            RemindersPanel.ResumeLayout(false);
            launchBarContextMenuStrip.ResumeLayout(false);
            cmsNotifyIcon.ResumeLayout(false);
            commandsToolbar.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
