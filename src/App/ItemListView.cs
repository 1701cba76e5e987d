/*
 * Holds the shared state of the item list: the item, selection, clipboard and paste lists with
 * their lock objects, and a set of one-shot System.Timers timers whose handlers do delayed work.
 * The constructor starts a low-priority background thread on RunUpdateLoop, wires each timer to
 * its handler, and builds a pool of hidden ItemTile controls sized to the container's height. It
 * then calls InitializeDatabase. That method acts only when the data file is missing: it restores
 * the file from a batch copy or from the copy beside the executable, seeds the first data and
 * statistics rows, and ends the application when no copy can be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Timers;
using CyteNo;
using System.Security.AccessControl;
using EPocalipse.IFilter;
using System.Security.Principal;
using System.Data.Objects.DataClasses;
using System.Data.SqlServerCe;
using System.CodeDom.Compiler;
using Microsoft.Win32;
using Timer = System.Timers.Timer;

namespace App
{
    sealed partial class ItemListView
    {
        internal bool IsFolderIndicationEnabled = false;

        private volatile int updateCount;

        /*******************************************************************/
        internal Panel ContainingControl;
        internal bool ClipboardCut = false;
        internal FileItem Renamed = null;
        internal FileItem Dragging = null;
        internal FileItem DragSelectStart = null;
        internal FileItem PreviousFocused = null;
        private CyteNo.ItemTile focusedToolTip = null;
        private FileItem focused = null;
        internal FileItem BeginSelection;
        internal MouseButtons DragButton;
        public string SelectedDescription = "";
        /// <summary>
        /// Only LastOpenedFileTime gets an initializer, which is the default DateTime
        /// (DateTime.MinValue); RenderStartTime keeps the field default, which is the same value.
        /// </summary>
        internal DateTime LastOpenedFileTime = new DateTime(),RenderStartTime;
        private bool keyboardnavigation = false;
        private bool focusFirst;
        /// <summary>
        /// The "= false" applies only to includingFileListBox; buildListBox is false as well, but
        /// only because that is the default for a bool field.
        /// </summary>
        private bool buildListBox,includingFileListBox = false;
        internal bool smartResort,FileSelectedByEnter = false;
        internal volatile bool showSystemFiles = false;
        internal bool showSystemFilesNow;
        internal DragDropEffects preferedDragDropEffect;
        internal bool isDragMovePossible;
        internal CyteNo.SortTypes  DecidedSortType;
        private DateTime RenderLag;
        private bool InitiateRenderLag;
        internal int MoveFirstVisibleDown;
        internal volatile bool isRendering;
        private DateTime lastRenderTime;
        /// <summary>
        /// Reads the BlockPreviews setting once, when the object is created, removes every asterisk
        /// and splits on commas, so "*.exe,*.dll" becomes ".exe" and ".dll". Entries are not
        /// trimmed, so a space after a comma stays at the start of the next entry.
        /// </summary>
        string[] blockedPreviews = CyteNo.Properties.Settings.Default.BlockPreviews.Replace("*","").Split(new char[] {','});
        internal List<Point> RectangleLocations = new List<Point>();
        /// <summary>
        /// Set to one-shot in the constructor, so each Start raises UpdateSelectedDescription once,
        /// 80 ms later.
        /// </summary>
        Timer selectedTimer = 
            new Timer(80);

        internal List<LogEntry> Reminders =new List<LogEntry>();

        /*******************************************************************/
        internal object AllItemsLock = new object();
        /// <summary>
        /// ClearItems locks Commns.ItemsC.AllItemsLock rather than this instance's own lock object;
        /// the two are the same lock only when this instance is the one held in Commns.ItemsC.
        /// </summary>
        internal List<FileItem> AllItems = new List<FileItem>();

        internal List<FileItem> ActiveItems = new List<FileItem>();
        internal List<FileItem> GarbageItems = new List<FileItem>();
        internal List<FileItem> Selected = new List<FileItem>();
        /// <summary>
        /// Both sets compare keys ignoring case, so "A.TXT" and "a.txt" count as one entry.
        /// </summary>
        internal HashSet<string> LockedItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal HashSet<string> ReadLockedItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal object PasteItemsLocker = new object();
        internal List<string> PasteItems = new List<string>();
        
        internal List<string> ClipboardItems = new List<string>();
        internal List<ItemTile> Rendered = new List<ItemTile>();
        object sidebarNodesLocker = new object();
        internal Dictionary<string, string> LaunchbarShortcuts = new Dictionary<string, string>();
        internal Queue<string> RecentItems = new Queue<string>();
        /// <summary>
        /// The interval is twice the system mouse-hover time; the timer is set to one-shot in the
        /// constructor and raises ShowFocusedToolTip.
        /// </summary>
        internal Timer focusTimer = 
            new Timer(SystemInformation.MouseHoverTime * 2);
        int mouseOverControlIndex = -1;
        internal string LastOpenedFilePath = "";

        internal List<string> destinationDirectory = new List<string>();
        internal object destinationDirectoryLocker = new object();
        internal List<string> deleteDirectory = new List<string>();
        internal object deleteDirectoryLocker = new object();

        /// <summary>
        /// filterTimer, renderTimer and renderSimpleTimer are set in the constructor to marshal
        /// their Elapsed handlers through Commns.MW, so those handlers do not run on a thread-pool
        /// thread.
        /// </summary>
        private Timer filterTimer = new Timer(100);
        private bool filterActiveItems = true;

        internal string FileToBeFocused = "";

        private Timer renderTimer = new Timer(150);
        private Timer renderSimpleTimer = new Timer(90);

        public volatile bool StopUpdate;
        /// <summary>
        /// AutoResetEvent starts unsignalled; each Set releases one waiting thread and then resets
        /// on its own.
        /// </summary>
        public EventWaitHandle UpdateLocker = new AutoResetEvent(false);
        private Thread descriptorUpdateThread;
        
 
        internal List<Tuple<string,bool>> DeletedItemsToCheck =
            new List<Tuple<string,bool>>();
        internal List<Tuple<string,string>> RenamedItemsToCheck =
            new List<Tuple<string, string>>();

        /// <summary>
        /// Set to one-shot in the constructor; OnPropertiesSaveTimerElapsed runs 10 seconds after
        /// each Start.
        /// </summary>
        internal Timer propertiesSaveTimer = new Timer(10000);

        internal List<IGrouping<string, string>> FileGroups;
        internal WinkPipeSync winkLoopSync;
        int jobsinwinkpipe;
        /// <summary>
        /// Creates a WinkPipeSync when the count leaves zero and disposes it when the count returns
        /// to zero. Trace: 0 to 1 creates one, 1 to 2 changes nothing, 2 to 0 disposes it and sets
        /// it to null.
        /// </summary>
        internal int JobsInWinkPipe
        {
            get { return jobsinwinkpipe; }
            set
            {
                // This test uses the old count before the new value is stored, so setting 0 while
                // the count is already 0 also takes this branch and creates an instance.
                if (jobsinwinkpipe == 0)
                {
                    winkLoopSync = new WinkPipeSync();
                }
                else if (value == 0)
                {
                    winkLoopSync.Dispose();
                    winkLoopSync = null;
                }
                jobsinwinkpipe = value;
            }
        }

        /*******************************************************************/
        public ItemListView(Panel containingControl)
        {
            // The thread is a background thread, so it does not keep the process alive when the
            // application exits. It is started before any other field is set up in this
            // constructor.
            descriptorUpdateThread = new Thread(RunUpdateLoop);
            descriptorUpdateThread.IsBackground = true;
            descriptorUpdateThread.Priority = ThreadPriority.BelowNormal;
            descriptorUpdateThread.Start();



            // A one-shot 50 ms timer with no synchronizing object, so OnRegKeyTimerElapsed runs on
            // a thread-pool thread.
            RegKeyExtensionTimer =new System.Timers.Timer(50);
            RegKeyExtensionTimer.AutoReset = false;
            RegKeyExtensionTimer.Elapsed += OnRegKeyTimerElapsed;



            selectedTimer.AutoReset = false;
            selectedTimer.Elapsed += UpdateSelectedDescription;

            // SynchronizingObject makes the timer call Invoke on Commns.MW, so
            // OnRenderTimerElapsed runs on that object's thread.
            renderTimer.SynchronizingObject = Commns.MW;
            renderTimer.AutoReset = false;
            renderTimer.Elapsed += OnRenderTimerElapsed;

            renderSimpleTimer.SynchronizingObject = Commns.MW;
            renderSimpleTimer.AutoReset = false;
            renderSimpleTimer.Elapsed += OnScrollRefresh;

            filterTimer.SynchronizingObject = Commns.MW;
            filterTimer.AutoReset = false;
            filterTimer.Elapsed += OnFilterTimerElapsed;

            focusTimer.AutoReset = false;
            focusTimer.Elapsed += ShowFocusedToolTip;

            propertiesSaveTimer.AutoReset = false;
            propertiesSaveTimer.Elapsed += OnPropertiesSaveTimerElapsed;


            ContainingControl = containingControl;

            // Replaces the list made by the field initializer with a fresh one before the pool is
            // filled.
            Rendered = new List<ItemTile>();
            // The <= with integer division gives one tile more than the number of whole rows. For
            // example, a height of 500 with an item height of 40 and spacing of 10 gives 500 / 50
            // = 10, so i runs from 0 to 10 and builds 11 tiles.
            for (int i = 0; i <= ContainingControl.Height
                                        / (Commns.ItemHeight + Commns.ItemSpacing); i++)
            {
                ItemTile itile = new ItemTile();
                itile.Visible = false;
                ContainingControl.Controls.Add(itile);
                Rendered.Add(itile);
            }

            // Runs last, after the timers and the tile pool exist; it may show dialogs or call
            // Application.Exit.
            InitializeDatabase();
        }
        public void ClearItems(bool skipGarbage = false)
        {
            lock (Commns.ItemsC.AllItemsLock)
            {
                // Copies the current items into a new list, so the Clear below does not empty
                // GarbageItems. When skipGarbage is true, the previous garbage list is kept
                // unchanged.
                if (!(skipGarbage))
                    GarbageItems = new List<FileItem>(AllItems);
                AllItems.Clear();
                ActiveItems.Clear();
            }
            // Runs outside the lock, after both lists are cleared.
            Focused = null;
        
 
        }
        void InitializeDatabase()
        {

            // Nothing happens when data.ffs_db already exists in the database folder.
            if (!File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_db")))
            {
                if (File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_batch")))
                {
                    try
                    {
                        // Copies without overwrite. A successful copy returns at once and skips
                        // all seeding. Any failure is swallowed, and the method goes on to the
                        // copy beside the executable.
                        File.Copy(Path.Combine(Commns.DatabasePath, "data.ffs_batch"), 
                                  Path.Combine(Commns.DatabasePath, "data.ffs_db"));
                        return;
                    }
                    catch { }
                }
                // The file is checked again because the batch copy above may have failed in
                // different ways.
                if (!File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_db")))
                {
                    if (File.Exists(
                            Path.Combine(
                                Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db")))
                    {

                        try
                        {
                            File.Copy(
                                Path.Combine(
                                        Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db"),
                                  Path.Combine(Commns.DatabasePath, "data.ffs_db"));

                            // Captured by the lambda below, which uses the context eoc opened in
                            // the using block.
                            Action<long, string, bool, bool> addData = null;
                            lock (Commns.EOCLocker)
                            {
                                using (var eoc =
                                  new EntityObjectContext(Commns.EntityConnectionString))
                                {
                                    // data, extension, istemplate, IsReminder
                                    addData = (dataId, extension, isTemplate, isReminder) =>
                                    {
                                        var data = new CyteNo.data();
                                        data.DataID = dataId; data.Extension = "."+extension;
                                        data.Template = isTemplate; data.IsReminder = isReminder;
                                        CyteNo.statistics statistics = new CyteNo.statistics();
                                        statistics.id = dataId;
                                        // This thread already holds EOCLocker from the outer lock,
                                        // and Monitor locks are reentrant, so this nested lock
                                        // does not block.
                                        lock (CyteNo.Commns.EOCLocker)
                                        {
                                            if(!eoc.ExecuteStoreQuery<CyteNo.statistics>("SELECT * FROM [statistics] WHERE [id] = @p0",dataId).Any<CyteNo.statistics>())
                                                 eoc.statistics.AddObject(statistics);
                                            if(!eoc.ExecuteStoreQuery<CyteNo.data>( "SELECT * FROM [data] WHERE [DataID] = @p0",dataId).Any<CyteNo.data>())
                                                 eoc.data.AddObject(data);
                                            eoc.SaveChanges();
                                        }
                                    };

                                    try
                                    {
                                        // Touches each table first, so a broken mapping or failing
                                        // command shows up as the exceptions caught below, before
                                        // any row is added.
                                        LoadFirstRecords(eoc);
                                        addData(0, UiStrings.Bookmark, false, false);
                                    }
                                    catch (System.Data.MappingException)
                                    {
                                        // A batch copy, where there is one, replaces the current
                                        // file, which returns at once when the copy succeeds.
                                        if (File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_batch")))
                                            try
                                            {
                                                File.Copy(
                                                  Path.Combine(Commns.DatabasePath, "data.ffs_batch"),
                                                  Path.Combine(Commns.DatabasePath, "data.ffs_db"), true);
                                                return;
                                            }
                                            catch { }
                                        // Retries the insert on the same context after the batch
                                        // copy failed or was absent.
                                        try
                                        {
                                            addData(0, UiStrings.Bookmark, false, false);
                                        }
                                        catch (System.Data.MappingException)
                                        {
                                            if (File.Exists(
                                                Path.Combine(
                                                    Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db")))
                                            {

                                                try
                                                {
                                                    // Overwrites the database file with the copy beside
                                                    // the executable. Execution then continues to the
                                                    // inserts after the catch blocks.
                                                    File.Copy(
                                                        Path.Combine(
                                                                Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db"),
                                                          Path.Combine(Commns.DatabasePath, "data.ffs_db"), true);


                                                }
                                                catch (Exception ex) { ShowErrorAndExit(ex.Message); }

                                            }
                                            else
                                                ShowErrorAndExit(UiStrings.CorruptedInstallation);

                                        }
                                    }
                                    catch (System.Data.EntityCommandExecutionException)
                                    {
                                        // Same recovery as for MappingException, except that the
                                        // retry reloads the tables before adding the row.
                                        if (File.Exists(Path.Combine(Commns.DatabasePath, "data.ffs_batch")))
                                            try
                                            {
                                                File.Copy(
                                                  Path.Combine(Commns.DatabasePath, "data.ffs_batch"),
                                                  Path.Combine(Commns.DatabasePath, "data.ffs_db"), true);
                                                return;
                                            }
                                            catch { }
                                        try
                                        {
                                            LoadFirstRecords(eoc);
                                            addData(0, UiStrings.Bookmark, false, false);
                                        }
                                        catch (System.Data.EntityCommandExecutionException)
                                        {
                                            if (File.Exists(
                                                Path.Combine(
                                                    Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db")))
                                            {

                                                try
                                                {
                                                    File.Copy(
                                                        Path.Combine(
                                                                Path.GetDirectoryName(Application.ExecutablePath), "data.ffs_db"),
                                                          Path.Combine(Commns.DatabasePath, "data.ffs_db"), true);


                                                }
                                                catch (Exception ex) { ShowErrorAndExit(ex.Message); }

                                            }
                                            else
                                                ShowErrorAndExit(UiStrings.CorruptedInstallation);

                                        }
                                    }
                                    // Runs after the first insert succeeded or one of the recovery
                                    // branches finished. addData skips an id that already exists.
                                    addData(1, UiStrings.Template, true, false);
                                    // The setting limits rows 2 and 3 to a single insert; the flag
                                    // is set only in memory here.
                                    if (!CyteNo.Properties.Settings.Default.LaterAdded)
                                    {
                                        addData(2, UiStrings.Reminder, true, false);
                                        addData(3, UiStrings.Snooze, false, true);
                                        CyteNo.Properties.Settings.Default.LaterAdded = true;
                                    }
                                }

                                // The modal WaitingForm is shown and then disposed only when
                                // OldBookmarksImported is already true.
                                if (CyteNo.Properties.Settings.Default.OldBookmarksImported)
                                {
                                    var waitingForm = new WaitingForm();
                                    waitingForm.ShowDialog();
                                    waitingForm.Dispose();
                                }
                            }
                        }
                        catch (System.Exception ex) { ShowErrorAndExit(ex.Message); }
                    }
                    else
                        ShowErrorAndExit(UiStrings.CorruptedInstallation);

                }

            }
        }
        /// <summary>
        /// Each FirstOrDefault runs a query against its table; the results are discarded, and only
        /// the exceptions matter to the caller.
        /// </summary>
        void LoadFirstRecords(EntityObjectContext eoc)
        {
            eoc.data.FirstOrDefault();
            eoc.tags.FirstOrDefault();
            eoc.files.FirstOrDefault();
            eoc.statistics.FirstOrDefault();
            lock (Commns.EOCLocker)
            {
                eoc.CriticalTimes.FirstOrDefault();
            }
        }

        /// <summary>
        /// Application.Exit asks all message loops to close and then returns, so the caller keeps
        /// running after this call.
        /// </summary>
        void ShowErrorAndExit(string message)
        {
            MessageBox.Show(message, UiStrings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }
        /// <summary>
        /// Has no storage of its own; it reads and writes the filter of
        /// Commns.MW.CurrentCollection.
        /// </summary>
        internal string FilterString
        {
            get { return Commns.MW.CurrentCollection.FilterString; }
            set {  Commns.MW.CurrentCollection.FilterString = value; }
        }

        #region RegExtensionWatcher Stuff
        /// <summary>
        /// Only the setter takes the lock; reads are not locked.
        /// </summary>
        internal Microsoft.Win32.RegistryKey RegKeyExtension
        {
            get { return regkeyextension; }
            set
            {
                lock (regkeyextensionlocker)
                {
                    regkeyextension = value;
                }
            }
        }

        internal Timer RegKeyExtensionTimer;
        object regkeyextensionlocker = new object();
        Microsoft.Win32.RegistryKey regkeyextension;
        

        /// <summary>
        /// The null test runs outside the lock. Inside it, the key is disposed and then cleared
        /// through the setter, which takes the same lock again on this thread.
        /// </summary>
        private void OnRegKeyTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (RegKeyExtension != null)
                lock (regkeyextensionlocker)
            {
                RegKeyExtension.Dispose();
                RegKeyExtension = null;
            }
        }
        #endregion

        
    }
        
        
}
