/*
 * Saves the open tabs to settings, suggests up to three folders from recorded folder-navigation
 * statistics, and rebuilds the date-section headers and file-type list for the current item list.
 * saveLastState saves tabs only for a Normal collection and then calls generatePredictions.
 * generatePredictions queries the statistics database under Commns.EOCLocker and hands the
 * finished nodes to initializeContextTreeView through Invoke. updateDiscoveryBoxPanels snapshots
 * the Commns.ItemsC item lists under AllItemsLock and marks where each date section starts. It
 * then passes the file-type list to updateFileTypesListBoxContent through Invoke, with the
 * fileTypesListBoxProgramaticallyChanged field carrying its decision across. Most steps return
 * early as soon as Commns.isInitialized is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyteNo.Properties;
using Microsoft.WindowsAPICodePack.Shell;



namespace CyteNo
{
    using App;

    public sealed partial class MainWindow : Form
    {
        /// <summary>
        /// Applies DisambiguateNodeTexts to the tabbed history node itself and to each of its
        /// children, but only to the children of the old history node, not to that node itself.
        /// </summary>
        private void DisambiguateHistoryNodeTexts()
        {
            DisambiguateNodeTexts(this.tabbedHistoryTreeNode);
            foreach (TreeNode tn in this.tabbedHistoryTreeNode.Nodes)
            { DisambiguateNodeTexts(tn); }
            foreach (TreeNode tn in this.OldHistoryTreeNode.Nodes)
            { DisambiguateNodeTexts(tn); }
        }
        
        private void clearRedundantHistoryTabs(TabDescriptor TD)
        {
            // TDindex is -1 when TD is not in Tabs; no index is then skipped, and the i < TDindex
            // adjustment never fires.
            int i, TDindex = this.Tabs.IndexOf(TD);

            // Tabs.Count is re-read on every pass, and the --i after a removal revisits the slot
            // now holding the next tab. For example, with [A, TD, B] where A duplicates TD: A is
            // removed, TDindex drops from 1 to 0, i returns to 0 and skips TD.
            for (i = 0; i < this.Tabs.Count; ++i)
            {
                // A tab counts as redundant when its history matches TD's, or when it holds only
                // TD's current location. The selected tab and the cumulation tab are never
                // removed. A tab removed before TD moves TD, and TDindex with it, one place up.
                if (i != TDindex &&
                    this.Tabs[i] != this.SelectedTab &&
                    this.Tabs[i] != this.HistoryCummulationTab &&
                    (this.Tabs[i].History.SequenceEqual(TD.History) ||
                    (this.Tabs[i].History.Count == 1 &&
                    this.Tabs[i].History[0] == TD.CurrentHistory)))
                { RemoveTab(this.Tabs[i]); if (i < TDindex) --TDindex; --i; }
            }

        }

        private void saveLastState()
        {
            // Nothing is saved or predicted before Commns is initialized; later failures go to
            // Commns.ReportException instead of propagating.
            if (!Commns.isInitialized) { return; }

            try
            {
                // Save Tabs

                if (CurrentCollection.Type == CollectionType.Normal)
                {
                    // Only Normal collections have their tabs saved, but predictions below are
                    // regenerated for every collection type.
                    SaveTabs();
                }
                
                generatePredictions();
            }
            catch (Exception ex) { Commns.ReportException(ex); }
        }

        /// <summary>
        /// Save Tabs into Settings
        /// </summary>
        internal void SaveTabs()
        {
            if (!Commns.isInitialized) { return; }


            // The first saved entry is always a fresh descriptor for the Desk collection, so
            // LastTabs holds the desk plus at most 12 user tabs, 13 entries in all.
            TabDescriptor tempTD = new TabDescriptor();
            tempTD.SetCollection(this.Desk);

            Settings.Default.LastTabs = new List<TabDescriptor> { tempTD };

            // Tabs rejected by IsUserTab are left out before the 12-tab limit is applied, so they
            // never use up a slot.
            IEnumerable<TabDescriptor> TDs = this.TabsMRU.Where(IsUserTab);

            Settings.Default.LastTabs.AddRange(TDs.Take(12));

            // No Settings.Save call is made here; the new list is handed off by restarting the
            // properties save timer.
            Commns.RestartPropertiesSaveTimer();
        }



        #region GeneratePredictions


        
        /// <summary>
        /// Builds at most three contextual folder nodes from stored gotoFolder statistics and shows
        /// them under the contextual folders node.
        /// </summary>
        private void generatePredictions()
        {
            if (!Commns.isInitialized) { return; }

            // contextFolders stays null if an exception occurs before the node list is built, and
            // the tree then keeps its previous suggestions. An exception while building nodes
            // still shows the nodes already made.
            List<HistoryTreeNode> contextFolders = null;  // it needs to be intialized to check in the run time.
            try
            {
                List<string> dirs;

                // A collection with directories and no tags uses its own directories as sources;
                // otherwise every distinct parent folder of the library items is used.
                if (CurrentCollection.Collection.Count > 0 && CurrentCollection.Tags.Count == 0)
                {
                    // tags are empty, so do the search in the collection
                    dirs = CurrentCollection.Collection.Select(dir => dir.Directory).ToList();
                }
                else
                {
                    // do the search in whole library
                    lock (Commns.ItemsC.AllItemsLock)
                    { dirs = Commns.ItemsC.AllItems.Select(ifsi => Path.GetDirectoryName(ifsi.File.FullName)).Distinct().ToList(); }
                }


                List<statistics> predictions;
                // Any database failure ends the method quietly, leaving the current suggestions on
                // screen.
                try
                {
                    lock (Commns.EOCLocker)
                    {
                        // Database access is serialized on Commns.EOCLocker, and each query uses
                        // its own short-lived context.
                        using (EntityObjectContext statisticsDB = new EntityObjectContext(Commns.EntityConnectionString))
                        {
                            // Enumerable.Contains over the local dirs list limits rows to those
                            // whose From is one of the source folders.
                            predictions = statisticsDB.statistics.Where(sta => sta.OperationType == (int)Operation.gotoFolder && Enumerable.Contains(dirs, sta.From)).ToList();
                        }

                        if (!Commns.isInitialized) { return; }
                    }
                }
                catch { return; }

                List<statistics> dbResults = new List<statistics>();

                // These fields are reset on every run so maxima from an earlier run do not carry
                // over.
                MaxLastAccess = new DateTime(1900, 1, 1);
                MaxFrequency = 0;
                foreach (statistics item in predictions)
                {
                    if (!Commns.isInitialized) { return; }
                    
                    try
                    {
                        // Rows pointing at the Desk or Archive default path, or at a folder that
                        // no longer exists, are dropped; the path comparisons ignore case.
                        if (item.To.Equals(Desk.DefaultPath, StringComparison.OrdinalIgnoreCase) ||
                            item.To.Equals(Archive.DefaultPath, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(item.To))
                        { continue; }

                        dbResults.Add(item);

                        int? I = item.Frequency;
                        // A null Frequency compares as false, so rows without a frequency leave
                        // MaxFrequency unchanged; the same holds for a null LastEventTime below.
                        if (I > MaxFrequency && I != null) { MaxFrequency = (int)I; }

                        DateTime? d = item.LastEventTime;
                        if (d > MaxLastAccess) { MaxLastAccess = (DateTime)item.LastEventTime; }
                    }
                    catch { continue; }
                }






                // The order set by CompareStatistics decides which rows become suggestions, since
                // only the first three are turned into nodes.
                dbResults.Sort(CompareStatistics);


                // We need to have at least 3 nodes although statistically there isn't any.
                if (dbResults.Count < 3)
                {
                    List<statistics> dbResults2;
                    try
                    {
                        if (!Commns.isInitialized) { return; }

                        lock (Commns.EOCLocker)
                        {
                            using (EntityObjectContext statisticsDB = new EntityObjectContext(Commns.EntityConnectionString))
                            {
                                // This fallback ignores the source folders and takes all
                                // gotoFolder rows, most frequent first.
                                dbResults2 = statisticsDB.statistics.Where(sta => sta.OperationType == (int)Operation.gotoFolder).OrderByDescending(sta => sta.Frequency).ToList();
                            }

                            if (!Commns.isInitialized) { return; }
                        }
                    }
                    catch { return; }
                    
                    // j is the number of rows still needed to reach three. With one kept row, j =
                    // 2, so at most two fallback rows are added; i counts only rows that pass the
                    // filters.
                    int i = 0, j = 3 - dbResults.Count;
                    foreach (statistics item in dbResults2)
                    {
                        if (!Commns.isInitialized) { return; }
                        
                        if (i == j) { break; }
                        try
                        {
                            // A folder already suggested is not added a second time.
                            if (item.To.Equals(Desk.DefaultPath, StringComparison.OrdinalIgnoreCase) ||
                                item.To.Equals(Archive.DefaultPath, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(item.To) ||
                                dbResults.Exists(result => item.To.Equals(result.To, StringComparison.OrdinalIgnoreCase)))
                            { continue; }

                            ++i;
                            dbResults.Add(item);
                        }
                        catch { continue; }
                    }

                    // If nothing qualifies at all, a single bare statistics row pointing at the
                    // Archive folder is used as the only suggestion.
                    if (dbResults.Count == 0)
                    { statistics item = new statistics(); item.To = Archive.DefaultPath; dbResults.Add(item); }

                }

                contextFolders = new List<HistoryTreeNode>();

                // counter reaches 4 on the fourth row and breaks, so at most three nodes are made
                // even when the first query kept more rows.
                int counter = 0;
                foreach (statistics item in dbResults)
                {
                    if (!Commns.isInitialized) { return; }
                    
                    if (++counter == 4) { break; }
                    HistoryTreeNode HTN = new HistoryTreeNode();
                    HTN.Collection = new CollectionDescriptor(item.To);
                    HTN.ContextMenuStrip = this.cmsTvFolder;
                    // Every suggestion uses image 20, is named after its collection and shows the
                    // folder path as its tooltip.
                    HTN.ImageIndex = HTN.SelectedImageIndex = 20; HTN.Name = HTN.Collection.Name; HTN.ToolTipText = HTN.Collection.DefaultPath;
                    HTN.Type = FolderNodeKind.Contextual;
                    contextFolders.Add(HTN);
                }
            }
            catch (Exception ex) { Commns.ReportException(ex); }

            if (contextFolders != null)
            {
                // Invoke runs the tree update on the thread that owns the form and waits for it to
                // finish.
                this.Invoke((Action<List<HistoryTreeNode>>)initializeContextTreeView, new object[] { contextFolders });
            }
        }


        /// <summary>
        /// Replaces the contextual folder nodes in one batch between SuspendLayout and
        /// ResumeLayout, expanding or collapsing the parent according to SuggestedTabsVisible.
        /// </summary>
        private void initializeContextTreeView(List<HistoryTreeNode> contextualFolders)
        {
            this.tvFolders.SuspendLayout();

            this.contextualFoldersTreeNode.Nodes.Clear();
            this.contextualFoldersTreeNode.Nodes.AddRange(contextualFolders.ToArray());

            if (Settings.Default.SuggestedTabsVisible)
            {
                // Restoring TopNode. TreeNode.Expand() seems to change the treeview TopNode so that it locate Contextual Folders TreeNode as TopNode.

                TreeNode topNode = this.tvFolders.TopNode;
                this.contextualFoldersTreeNode.Expand();
                this.tvFolders.TopNode = topNode;
            }
            else { this.contextualFoldersTreeNode.Collapse(); }

            // Disambiguation runs after the new nodes are added, so it sees the full set of
            // suggestions.
            DisambiguateNodeTexts(this.contextualFoldersTreeNode);

            this.tvFolders.ResumeLayout();
        }


        /// <summary>
        /// Date sections are marked only for access-date or modified-date sorting, or for smart
        /// sort when ItemsC has settled on modified date. The file-type list and menu are rebuilt
        /// under any sort.
        /// </summary>
        private void updateDiscoveryBoxPanels(bool includeFileTypesListBox, int selectedIndex = -1, string searchPath = null)
        {
            string[] sectionNames;
            try
            {
                if (CurrentCollection.SortType == SortTypes.DateAccessed ||
                    CurrentCollection.SortType == SortTypes.DateModified ||
                    (CurrentCollection.SortType == SortTypes.SmartSort && Commns.ItemsC.DecidedSortType == SortTypes.DateModified))
                {
                    ItemListView.FileItem[] currentFilteredItems;
                    lock (Commns.ItemsC.AllItemsLock)
                    { currentFilteredItems = Commns.ItemsC.ActiveItems.ToArray(); }

                    // Section marking runs only when more than two items are active.
                    if (Commns.ItemsC.ActiveItems.Count > 2)
                    {
                        DateTime[] DatesArray = new DateTime[7];

                        // today
                        DatesArray[0] = DateTime.Today;

                        // Goes back DayOfWeek minus the culture's FirstDayOfWeek days. On a
                        // Wednesday (3) with Monday (1) first, that is 2 days back to Monday. On a
                        // Sunday (0) the offset is -1, which lands on tomorrow, so the next line
                        // moves it back 7 days to the previous Monday.
                        DatesArray[1] = DateTime.Today.AddDays(-((float)DateTime.Today.DayOfWeek - (float)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek));
                        if (DatesArray[1] >= DatesArray[0]) { DatesArray[1] = DatesArray[1].AddDays(-7); } // prevents current week being overlapped on this week

                        // this month
                        DatesArray[2] = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

                        // last month
                        if (DatesArray[2].Month > 1) { DatesArray[3] = new DateTime(DatesArray[2].Year, DatesArray[2].Month - 1, 1); }
                        else { DatesArray[3] = new DateTime(DatesArray[2].Year - 1, 12, 1); }

                        // this year
                        DatesArray[4] = new DateTime(DateTime.Today.Year, 1, 1);

                        // last year
                        DatesArray[5] = new DateTime(DateTime.Today.Year - 1, 1, 1);

                        // old
                        DatesArray[6] = new DateTime(1900, 1, 1);

                        string addon1;  // for explaining Last Month vs An Old Month
                        // The Earlier suffix is added to the previous-month label only when the
                        // week start lies in a different month from today.
                        if (DatesArray[1].Month != DateTime.Today.Month) { addon1 = (char)8206 + UiStrings.Earlier; }
                        else { addon1 = ""; }

                        string addon2;  // for clarifying An Old Date vs An Old Year concerning more than one years ago.
                        // The previous-year label gets the suffix when the week start, this
                        // month's start or last month's start falls in an earlier year.
                        if (DatesArray[1].Year != DateTime.Today.Year || DatesArray[2].Year != DateTime.Today.Year || DatesArray[3].Year != DateTime.Today.Year)
                        { addon2 = (char)8206 + UiStrings.Earlier; }
                        else { addon2 = ""; }

                        CultureInfo monthCulture = new CultureInfo(Localized.Culture);

                        // The seven names line up by index with the seven DatesArray boundaries.
                        sectionNames = new string[]  { UiStrings.Today,
                                                  UiStrings.ThisWeek,
                                                  CultureInfo.InvariantCulture.TextInfo.ToTitleCase(monthCulture.DateTimeFormat.GetAbbreviatedMonthName(DateTime.Today.Month)) + (char)8206 + UiStrings.Earlier,
                                                  CultureInfo.InvariantCulture.TextInfo.ToTitleCase(monthCulture.DateTimeFormat.GetAbbreviatedMonthName(DatesArray[3].Month)) + addon1,
                                                  DateTime.Today.Year + ((char)8206 + UiStrings.Earlier),
                                                  (DateTime.Today.Year - 1) + addon2,
                                                  UiStrings.Old
                                                };

                        // SectionsName now refers to the same array, so the write below also
                        // changes sectionNames.
                        Commns.SectionsName = sectionNames;
                        // True when today is the culture's first day of the week. The week
                        // boundary was then pushed back a full week, so the second section is
                        // labeled as last week.
                        if ((DateTime.Today) == DateTime.Today.AddDays(-((float)DateTime.Today.DayOfWeek - (float)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek)))
                        {
                            Commns.SectionsName[1] = UiStrings.LastWeek;
                        }


                        // Access sorting compares LastAccessTime; every other case that reaches
                        // here compares LastWriteTime.
                        Func<ItemListView.FileItem, DateTime> whichFieldOfCollectedItemsMustBeComparedWithDates;
                        if (CurrentCollection.SortType == SortTypes.DateAccessed)
                        { whichFieldOfCollectedItemsMustBeComparedWithDates = z => z.File.LastAccessTime; }
                        else
                        { whichFieldOfCollectedItemsMustBeComparedWithDates = z => z.File.LastWriteTime; }

                        int section = 0;  // section index


                        try
                        {

                            for (int i = 0; i < currentFilteredItems.Length; ++i)
                            {
                                // Items whose path no longer exists are skipped and keep whatever
                                // BeginningOfSection they had before.
                                if (Commns.Exists(currentFilteredItems[i].File.FullName) == false) { continue; }


                                bool sectionChanged = false;
                                // The section only ever grows, so this assumes the items arrive
                                // newest first. An item older than the 1900 boundary would push it past
                                // the last index, and the empty catch below would then stop
                                // marking the rest of the list.
                                while (whichFieldOfCollectedItemsMustBeComparedWithDates(currentFilteredItems[i]) < DatesArray[section])
                                {
                                    section++;
                                    sectionChanged = true;
                                }

                                // DateRange values are section + 1. For example, a first item from
                                // earlier this week moves section from 0 to 1 and is marked
                                // (DateRange)2.
                                if (i == 0 && section == 0)
                                { currentFilteredItems[i].BeginningOfSection = DateRange.Today; }  //the range is actually section+1 but section is zero based
                                else
                                {
                                    // Only the first item of each new section carries a header;
                                    // every other item is marked None.
                                    if (sectionChanged == true)
                                    { currentFilteredItems[i].BeginningOfSection = (DateRange)(section + 1); sectionChanged = false; }
                                    else
                                    { currentFilteredItems[i].BeginningOfSection = DateRange.None; }
                                }

                            }
                        }
                        catch { }
                    }
                }

                    ItemListView.FileItem[] allItems;
                    lock (Commns.ItemsC.AllItemsLock)
                    { allItems = Commns.ItemsC.AllItems.ToArray(); }

                    // Extensions come from all items, not only active ones, restricted to paths
                    // that still exist, upper-cased and de-duplicated.
                    var extensions = allItems.Where(AllItem => Commns.Exists(AllItem.File.FullName)).Select(GetExtensionUpper).Distinct();

                    // Extensions are grouped by MIME type, and the group keys become the entries
                    // of the file-type list.
                    List<IGrouping<string, string>> groupsList = extensions.GroupBy(GetMimeType).ToList();

                    // List of File Types in this ListBox
                    var types = groupsList.Select(result => result.Key).Distinct();
                    List<string> typesList = types.ToList();

                    int fileTypeListBoxLastIndex;
                    // An active extension clears the selection (-1). FileTypeIndex -1 maps to
                    // entry 0 and 6 to entry 1, which are the fixed entries added below. Any other
                    // index is looked up by name in the unsorted type list.
                    if (CurrentCollection.ActiveExtension.Length > 0) { fileTypeListBoxLastIndex = -1; }
                    else if (CurrentCollection.FileTypeIndex == -1) { fileTypeListBoxLastIndex = 0; }              //<All Items Types>
                    else if (CurrentCollection.FileTypeIndex == 6) { fileTypeListBoxLastIndex = 1; }               //<Folders> 
                    else if (typesList.Contains(Commns.FileTypesArray[CurrentCollection.FileTypeIndex])) { fileTypeListBoxLastIndex = typesList.IndexOf(Commns.FileTypesArray[CurrentCollection.FileTypeIndex]); }
                    else { fileTypeListBoxLastIndex = -1; }

                    // When includeFileTypesListBox is false, only the file-types menu is
                    // refreshed.
                    if (includeFileTypesListBox)
                    {
                        typesList.Sort(CompareStrings);



                        typesList.Insert(0, UiStrings.AllItemsTypes);
                        
                        // Third, we need to allocate folders in a list at the beginning of list
                        lock (Commns.ItemsC.AllItemsLock)
                        {
                            // The Folders entry is added only when at least one item path is an
                            // existing directory.
                            if (Commns.ItemsC.AllItems.Exists(IFSI => Directory.Exists( IFSI.File.FullName) ))
                            { typesList.Insert(1, UiStrings.Folders); }
                        }
                        // A chosen type's entry is looked up again in the list as it is shown:
                        // sorted, after All Items Types and Folders.
                        if (fileTypeListBoxLastIndex > -1 && CurrentCollection.FileTypeIndex > -1 && CurrentCollection.FileTypeIndex != 6)
                            fileTypeListBoxLastIndex = typesList.IndexOf(Commns.FileTypesArray[CurrentCollection.FileTypeIndex]);

                        // Updating LPH content 
                        Commns.ItemsC.FileGroups = groupsList;

                        // includeFileTypesListBox is always true inside this block, so the flag
                        // depends on a count change or on IsNewFileType finding an unseen entry.
                        this.fileTypesListBoxProgramaticallyChanged = includeFileTypesListBox &&
                            (typesList.Count != this.fileTypesListBox.Items.Count || typesList.Exists(IsNewFileType));

                        // The list box update runs on the form's thread through a blocking Invoke.
                        this.Invoke((Action<List<string>, int>)updateFileTypesListBoxContent, new object[]{ typesList, fileTypeListBoxLastIndex });
                        
                    }

                    
                

                // The second argument is true only when All Items Types is the selected entry; a
                // chosen type's place in the unsorted list can be 0 too.
                UpdateFileTypesMenu(groupsList, CurrentCollection.FileTypeIndex == -1 && fileTypeListBoxLastIndex == 0, searchPath);

            } catch (Exception ex) { Commns.ReportException(ex); }
        }

        /// <summary>
        /// The button text is always refreshed. The items and selection are replaced only when the
        /// flag was set and the shown entries differ from typesList, and an index of -1 clears the
        /// selection.
        /// </summary>
        private void updateFileTypesListBoxContent(List<string> typesList, int fileTypeListBoxLastIndex)
        {
            this.UpdateFileTypesButtonText();

            if (fileTypesListBoxProgramaticallyChanged == true)
            {
                if (!typesList.SequenceEqual(fileTypesListBox.Items.Cast<string>()))
                {
                    fileTypesListBox.Items.Clear();
                    fileTypesListBox.Items.AddRange(typesList.ToArray());

                    fileTypesListBox.SelectedIndex = fileTypeListBoxLastIndex;
                }
            }
        }

        #endregion GeneratePredictions

    }
}
