/*
 * Builds the preview text shown for a file or folder item, summarizes the current selection as a
 * size and count line, and keeps the focus, hover and keyboard-navigation state of the item tiles
 * matched to the view. LoadPreview fills a descriptor's Preview from one of several sources:
 * version info, shell detail columns, an IFilter text read, a shell folder listing or
 * LoadDirectoryLinks. It then clears UpdatePreview and asks for a redraw. RestartSelectedTimer and
 * QueueFilterRefresh restart their timers, so repeated calls push the next Elapsed back by a full
 * interval. The Focused, MouseOverControlIndex and KeyboardNavigation setters invalidate the
 * affected tiles and clear tooltips so painting follows the new state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using CyteNo;
using EPocalipse.IFilter;


namespace App
{
    internal sealed partial class ItemListView
    {
        /// <summary>
        /// Chooses a preview source from the item kind, link and extension. Whatever happens,
        /// including any exception swallowed by the outer catch, the finally block clears
        /// UpdatePreview and requests a redraw of the preview area when Preview ended up non-null.
        /// </summary>
        void LoadPreview(FileItem descriptor)
        {
            try
            {

                // A DirectoryItem with no link, or with a link that is a FileInfo, is previewed as
                // a file. Everything else, including FolderItem and items linked to a directory,
                // goes to the folder branch below.
                if (descriptor is DirectoryItem && (descriptor.linkedfl == null || descriptor.linkedfl is System.IO.FileInfo))
                {
                    #region file
                    string fname = null;
                    // When a link target exists its path is read rather than the item's own file.
                    if (descriptor.linkedfl != null) fname = descriptor.linkedfl.FullName;
                    else fname = descriptor.File.FullName;
                    // A missing file gets no preview. The return still passes through the finally
                    // block, so an older Preview is redrawn.
                    if (!File.Exists(fname))
                    {
                        descriptor.UpdatePreview = false;
                        return;
                    }

                    // The access time is captured before any read so it can be written back
                    // afterwards on OS major versions below 6.
                    DateTime LAT = File.GetLastAccessTime(fname);

                    // Only .url files skip this branch. They are enumerated as a shell namespace
                    // in the else branch further down.
                    if (!string.Equals(System.IO.Path.GetExtension(fname), ".url", StringComparison.OrdinalIgnoreCase))
                    {
                        if (descriptor.linkedfl == null || descriptor.linkedfl is System.IO.FileInfo)
                        {
                            // The executable check matches on either the item's own extension or
                            // the linked file's extension, case-insensitively.
                            if (string.Equals(descriptor.File.Extension, ".exe", StringComparison.OrdinalIgnoreCase) || string.Equals(descriptor.File.Extension, ".ocx", StringComparison.OrdinalIgnoreCase) ||
                                (descriptor.linkedfl != null && (string.Equals(descriptor.linkedfl.Extension, ".exe", StringComparison.OrdinalIgnoreCase) || string.Equals(descriptor.linkedfl.Extension, ".ocx", StringComparison.OrdinalIgnoreCase))))
                            {
                                try
                                {
                                    FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(fname);
                                    // Product name, "v" plus file version, description and company
                                    // are joined with CRLF. Null fields become empty lines.
                                    descriptor.Preview = myFileVersionInfo.ProductName + "\r\nv" + myFileVersionInfo.FileVersion + "\r\n" + myFileVersionInfo.FileDescription + "\r\n" + myFileVersionInfo.CompanyName + "\r\n";
                                }
                                catch
                                {
                                    // nothing to do
                                }

                            }
                            else
                            {
                                #region mime
                                // The mime category returned here selects one of the branches
                                // below: images, music, videos, blocked paths or the text filter.
                                string mime = IconsCollection.GetMimeFromExtension(System.IO.Path.GetExtension(fname));

                                // Images outside the recycle collection use a single shell detail
                                // column. The column index depends on the OS major version.
                                if (string.Equals(mime, UiStrings.Images, StringComparison.OrdinalIgnoreCase) && Commns.MW.CurrentCollection != null && Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                {
                                    Shell32.Shell sh = null;
                                    Shell32.Folder folder = null;
                                    Shell32.FolderItem item = null;
                                    try
                                    {
                                        sh = new Shell32.Shell();
                                        folder = sh.NameSpace(System.IO.Path.GetDirectoryName(fname));
                                        item = folder.ParseName(System.IO.Path.GetFileName(fname));
                                        if (Environment.OSVersion.Version.Major == 5)
                                        {
                                            descriptor.Preview = folder.GetDetailsOf(item, 26) + "\r\n";

                                        }
                                        else
                                        {

                                            descriptor.Preview = folder.GetDetailsOf(item, 31) + "\r\n";

                                        }
                                        // An empty column leaves only the CRLF suffix, so it is
                                        // reset to an empty string and no blank line is shown.
                                        if (string.Equals((string)descriptor.Preview, "\r\n", StringComparison.Ordinal)) descriptor.Preview = "";
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        Commns.ReleaseComObject(sh, folder, item);
                                    }

                                }
                                else if (string.Equals(mime, UiStrings.Music, StringComparison.Ordinal) && Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                {
                                    Shell32.Shell sh = null;
                                    Shell32.Folder folder = null;
                                    Shell32.FolderItem item = null;
                                    try
                                    {
                                        sh = new Shell32.Shell();
                                        folder = sh.NameSpace(System.IO.Path.GetDirectoryName(fname));
                                        item = folder.ParseName(System.IO.Path.GetFileName(fname));
                                        // Music joins four shell detail columns with CRLF. The
                                        // column indices are picked per OS version, and any
                                        // version not matched here leaves Preview unchanged.
                                        if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                                        {
                                            descriptor.Preview = folder.GetDetailsOf(item, 216) + "\r\n" + folder.GetDetailsOf(item, 14) + "\r\n" +
                                                folder.GetDetailsOf(item, 15) + "\r\n" + folder.GetDetailsOf(item, 27);
                                        }
                                        else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                                        {
                                            descriptor.Preview = folder.GetDetailsOf(item, 203) + "\r\n" + folder.GetDetailsOf(item, 14) + "\r\n" +
                                                folder.GetDetailsOf(item, 15) + "\r\n" + folder.GetDetailsOf(item, 27);
                                        }
                                        else if (Environment.OSVersion.Version.Major == 5)
                                        {

                                            descriptor.Preview = folder.GetDetailsOf(item, 16) + "\r\n" + folder.GetDetailsOf(item, 17) + "\r\n" +
                                                folder.GetDetailsOf(item, 18) + "\r\n" + folder.GetDetailsOf(item, 21);

                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        Commns.ReleaseComObject(sh, folder, item);
                                    }

                                }
                                else if (string.Equals(mime, UiStrings.Videos, StringComparison.Ordinal) && Commns.MW.CurrentCollection.Type != CollectionType.Recycle)
                                {
                                    Shell32.Shell sh = null;
                                    Shell32.Folder folder = null;
                                    Shell32.FolderItem item = null;
                                    try
                                    {
                                        sh = new Shell32.Shell();
                                        folder = sh.NameSpace(System.IO.Path.GetDirectoryName(fname));
                                        item = folder.ParseName(System.IO.Path.GetFileName(fname));
                                        if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
                                        {
                                            // Video details are written only when column 282 is
                                            // non-empty. Otherwise Preview keeps its previous
                                            // value.
                                            if (folder.GetDetailsOf(item, 282).Length > 0) descriptor.Preview = folder.GetDetailsOf(item, 27) + "\r\n" + folder.GetDetailsOf(item, 282) + "x" + folder.GetDetailsOf(item, 280) + "\r\n";
                                        }
                                        else if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
                                        {
                                            if (folder.GetDetailsOf(item, 282).Length > 0) descriptor.Preview = folder.GetDetailsOf(item, 27);
                                        }
                                        else if (Environment.OSVersion.Version.Major == 5)
                                        {
                                            if (folder.GetDetailsOf(item, 282).Length > 0)
                                            {
                                                descriptor.Preview = folder.GetDetailsOf(item, 21);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        Commns.ReleaseComObject(sh, folder, item);
                                    }
                                }
                                else if (Array.Exists(blockedPreviews, el => string.Equals(el, fname, StringComparison.OrdinalIgnoreCase)))
                                {
                                    descriptor.UpdatePreview = false;
                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        using (FilterReader reader = new FilterReader(fname))
                                        {
                                            // The buffer holds PreviewLength chars, but at most
                                            // PreviewLength - 1 are read. With PreviewLength 500,
                                            // slot 499 always stays '\0' and is dropped by the
                                            // control-character filter below.
                                            char[] chars = new char[CyteNo.Properties.Settings.Default.PreviewLength];

                                            int length = reader.Read(chars, 0, CyteNo.Properties.Settings.Default.PreviewLength - 1);

                                            // Control characters other than CR are stripped, and
                                            // each CR then ends a line. For example, "ab\r\nc\0\0"
                                            // becomes "ab\r\nc".
                                            descriptor.Preview = new string(chars.Where(c => !char.IsControl(c) || c == (char)13).ToArray()).Replace(((char)13).ToString(), "\r\n").Trim();
                                            chars = null;
                                        }
                                    }
                                    catch
                                    {
                                        // A failed filter read only clears the flag here. Preview
                                        // keeps whatever it held, and the finally block clears the
                                        // flag again.
                                        descriptor.UpdatePreview = false;

                                    }
                                }
                                #endregion mime
                            }
                        }
                    }
                    else
                    {
                        #region infolder
                        // The shell folder's item names are listed, each followed by a tab.
                        Shell32.Shell sh = null;
                        Shell32.Folder folder = null;
                        StringBuilder sb = new StringBuilder();
                        try
                        {
                            sh = new Shell32.Shell();
                            folder = sh.NameSpace(fname);
                            Shell32.FolderItems items = folder.Items();

                            foreach (Shell32.FolderItem item in items)
                            {
                                sb.Append(item.Name); sb.Append('\t');
                                // The limit is checked after appending, so the text can overshoot
                                // it by one name. With PreviewLength 10, "alpha\t" (6) then
                                // "bravo\t" gives 12 chars, which ends the loop with both names
                                // kept.
                                if (sb.Length > CyteNo.Properties.Settings.Default.PreviewLength) break;
                            }
                            descriptor.Preview = sb.ToString();
                        }
                        catch
                        {
                            descriptor.UpdatePreview = false;
                        }
                        finally
                        {
                            // The FolderItems collection and the loop items are not passed here;
                            // only the shell and the folder are released.
                            Commns.ReleaseComObject(sh, folder, null);
                        }
                        #endregion infolder
                    }

                    // The access time saved in LAT is put back only on OS major versions below 6.
                    // A failure to set it is ignored.
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        try
                        {
                            File.SetLastAccessTime(fname, LAT);
                        }
                        catch
                        {
                            // nothing to do
                        }
                    }
                    #endregion file
                }

                else
                {
                    // folder
                    FolderItem di;
                    // A FolderItem is used directly. Otherwise a new item is created from the link
                    // target and cast to FolderItem.
                    if (descriptor is FolderItem)
                    {
                        di = (FolderItem)descriptor;
                    }
                    else di = (FolderItem)Commns.CreateFileItem(descriptor.linkedfl);
                    // LinkWinkIndex is reset to -1 before LoadDirectoryLinks runs, which receives
                    // di by reference.
                    di.LinkWinkIndex = -1;
                    // PreviewLocker guards the assignment, so readers that take the same lock
                    // never see it mid-update.
                    lock (descriptor.PreviewLocker) descriptor.Preview = LoadDirectoryLinks((DirectoryInfo)di.File, ref di);
                }
            }
            catch
            {
            }
            finally
            {
                descriptor.UpdatePreview = false;
                if (descriptor.Preview != null)
                    descriptor.RaiseRedraw(Commns.MW.PreviewRectangle);
            }
        }



        public void RestartSelectedTimer()
        {
            // Stopping before starting resets the elapsed countdown, so the next Elapsed comes one
            // full interval after the latest call.
            selectedTimer.Stop();
            selectedTimer.Start();
        }

        internal List<MainWindow.CollectionDescriptor> SidebarNodes
        {
            get
            {
                // The lock covers only reading the list reference from settings. Callers then use
                // the returned list outside it.
                lock (sidebarNodesLocker)
                {
                    return CyteNo.Properties.Settings.Default.NodeCollectionsRoaming;
                }
            }
            set
            {
                lock (sidebarNodesLocker)
                {
                    CyteNo.Properties.Settings.Default.NodeCollectionsRoaming = value;
                }
                // After a new list is stored, the settings save timer is restarted and the file
                // menu is rebuilt from the new nodes.
                Commns.RestartPropertiesSaveTimer();
                Commns.MW.fileMenu.ResetMenu();
            }
        }

        /// <summary>
        /// Recomputes Selected from ActiveItems and formats SelectedDescription. It then invokes
        /// GlobalSelectedChanged through Commns.MW.
        /// </summary>
        private void UpdateSelectedDescription(object sender, ElapsedEventArgs e)
        {
            lock (Commns.ItemsC.AllItemsLock)
            {
                // Above 1000 items the Selected filter runs through PLINQ. Either way it happens
                // under AllItemsLock, so ActiveItems cannot change during the scan.
                if (AllItems.Count > 1000) Selected = ActiveItems.AsParallel().Where(o => o.Selected).ToList();
                else Selected = ActiveItems.Where(o => o.Selected).ToList();
            }

            if (Selected.Count > 0)
            {
                string d;
                if (Selected.Count > 1)
                    d = UiStrings.Items;
                else
                    d = UiStrings.Item;
                long size = 0;
                int dirs = 0;
                string foldersub;

                // File-type items, which are DirectoryItem here, add their FileInfo length. Folder
                // items add FilesSize and DirCount only once their Preview is loaded. A folder
                // without a preview counts toward the item total but not the size.
                foreach (FileItem t in Selected)
                {
                    if (t is DirectoryItem)
                        size += ((FileInfo)t.File).Length;
                    else
                    {
                        if (t.Preview != null)
                        {
                            size += ((FolderItem)t).FilesSize;
                            dirs += ((FolderItem)t).DirCount;
                        }
                    }
                }

                string Size;
                // Size is shown when it is positive or when no subfolders were counted. A
                // selection of empty files therefore reads as a zero size, while folders with no
                // file bytes show only their subfolder count.
                if (size > 0 || dirs == 0) Size = Commns.FileSizeString(size); else Size = "";

                string dirss;
                if (dirs > 0)
                {
                    if (dirs > 1) foldersub = UiStrings.Subfolders; else foldersub = UiStrings.Subfolder;
                    // The comma is added only when a size precedes it. This keeps the text from
                    // starting with ", " when Size is empty.
                    if (size > 0) dirss = ", " + dirs + " " + foldersub;
                    else dirss = dirs + " " + foldersub;
                }
                else
                {
                    dirss = "";
                }
                // Files of 1000 and 2000 bytes plus one loaded folder with FilesSize 500 and
                // DirCount 3 give size 3500 and dirs 3. The result is the size string for 3500,
                // then ", 3 " and the Subfolders string, then ", 3 " with the Items and Selected
                // strings.
                SelectedDescription = Size + dirss + ", " + Selected.Count + " " + d + " " + UiStrings.Selected;
            }
            else
            {
                SelectedDescription = "";
            }

            if (!Commns.MW.IsDisposed)
            {
                // Invoke runs GlobalSelectedChanged synchronously on the thread that owns
                // Commns.MW. The call is skipped once Commns.MW is disposed.
                Commns.MW.Invoke(new Action(Commns.MW.GlobalSelectedChanged));
            }
        }

        internal FileItem Focused
        {
            get { return focused; }
            set
            {

                ItemTile pf = null;
                // The new item's tile is taken up front so it can be repainted after focused
                // changes.
                if (value != null) pf = value.RenderingControl;
                if (!Object.ReferenceEquals(value, focused))
                {
                    // PreviousFocused is updated whenever the reference changes, even when the
                    // paths match and focused is left as it is below.
                    PreviousFocused = focused;
                    if (focusedToolTip != null)
                    {
                        Commns.MW.keyboardToolTip.Hide(focusedToolTip);
                        focusedToolTip = null;
                    }

                }

                // Setting or clearing focus from or to null is applied directly. A non-null value
                // also records its path in the current collection.
                if (focused == null || value == null)
                {
                    focused = value;
                    // neccessary for drag event
                    if (value != null) Commns.MW.CurrentCollection.Focused = value.File.FullName;
                    if (focused != null && pf != null)
                    {
                        pf.Invalidate();
                    }

                }
                else if (focused.File != null)
                {
                    // Paths are compared case-insensitively, and a new item with the same path as
                    // the focused one leaves focused unchanged. When the current focused item has
                    // a null File, the new value is not applied.
                    if (!string.Equals(focused.File.FullName, value.File.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        ItemTile r = focused.RenderingControl;
                        if (r != null)
                        {
                            // In keyboard mode the old tile's checkbox highlight is turned off
                            // before repainting.
                            if (KeyboardNavigation) r.selectedCheckBox.ActiveState = false;
                            r.Invalidate();

                        }

                        focused = value;
                        Commns.MW.CurrentCollection.Focused = value.File.FullName;
                        if (pf != null)
                        {
                            pf.Invalidate();
                            if (KeyboardNavigation)
                            {
                                pf.selectedCheckBox.ActiveState = true;
                                focusTimer.Stop();
                                focusTimer.Start();
                                // Elapsed events of focusTimer are marshalled through the newly
                                // focused tile's thread by way of SynchronizingObject.
                                focusTimer.SynchronizingObject = pf;

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the tooltip of the focused tile only in keyboard navigation and while the file
        /// menu is hidden. The tile is stored in focusedToolTip so the Focused setter can hide it
        /// on the next focus change.
        /// </summary>
        private void ShowFocusedToolTip(object sender, ElapsedEventArgs e)
        {
            if (Commns.ItemsC.KeyboardNavigation)
            {
                if (Focused != null && Focused.RenderingControl != null)
                {
                    if (!Commns.MW.fileMenu.Visible)
                    {
                        focusedToolTip = focused.RenderingControl;
                        Focused.RenderingControl.updateToolTip();
                    }
                }
            }
        }


        public void RevealItem(FileItem item)
        {
            // Calls made off the UI thread are re-dispatched synchronously through the first
            // rendered tile and then return.
            if (Rendered[0].InvokeRequired)
            {
                Rendered[0].Invoke(new Action<FileItem>(RevealItem), new object[] { item });
                return;
            }
            if (Rendered[0].Descriptor != null)
            {

                Commns.ItemsC.Focused = item;

                // The visible range is FirstVisibleControl through FirstVisibleControl +
                // Rendered.Count - 1. With FirstVisibleControl 10 and five tiles, indices 10 to 14
                // are on screen.
                if (Commns.ItemsC.ActiveItems.IndexOf(item) < Commns.MW.CurrentCollection.FirstVisibleControl
                    || Commns.ItemsC.ActiveItems.IndexOf(item) > Commns.MW.CurrentCollection.FirstVisibleControl + Rendered.Count - 1)
                {
                    // and we make item visible
                    if (Commns.ItemsC.Rendered.Count < 2 || Commns.ItemsC.ActiveItems.IndexOf(Commns.ItemsC.Rendered[Commns.ItemsC.Rendered.Count - 2].Descriptor) > Commns.ItemsC.ActiveItems.IndexOf(item))
                    {
                        // With fewer than two tiles, or when the item lies above the
                        // second-to-last rendered tile, the view scrolls so the item is the first
                        // one shown.
                        Commns.MW.CurrentCollection.FirstVisibleControl = Commns.ItemsC.ActiveItems.IndexOf(item);
                    }
                    else
                    {
                        // Otherwise the view scrolls to Maximum - LargeChange + 1, the largest
                        // position a user can reach with the scroll bar. With the example above,
                        // an item at index 20 scrolls the view to the end.
                        Commns.MW.CurrentCollection.FirstVisibleControl = Commns.MW.ItemsScrollBar.Maximum - Commns.MW.ItemsScrollBar.LargeChange + 1;
                    }
                }
                else
                {
                    if (item.RenderingControl != null)
                    {
                        // An item that is already on screen only receives input focus on its tile.
                        item.RenderingControl.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// The index refers to Rendered, and -1 means no tile is under the mouse.
        /// </summary>
        internal int MouseOverControlIndex
        {
            get { return mouseOverControlIndex; }
            set
            {
                int oldIndex = mouseOverControlIndex;
                mouseOverControlIndex = value;
                if (oldIndex != mouseOverControlIndex)
                {

                    if (oldIndex > -1)
                    {
                        // The old index is bounds-checked because Rendered may have shrunk since
                        // it was stored. Its hover and tooltip rectangles are zeroed so stale
                        // areas are not painted.
                        if (oldIndex < Rendered.Count)
                        {
                            Rendered[oldIndex].selectedCheckBox.ActiveState = false;
                            Rendered[oldIndex].HoverRectangle = Rendered[oldIndex].LastToolTipRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
                            Rendered[oldIndex].Invalidate();
                        }
                    }
                    if (mouseOverControlIndex != -1)
                    {
                        Rendered[mouseOverControlIndex].selectedCheckBox.ActiveState = true;
                        Rendered[mouseOverControlIndex].Invalidate();

                    }
                }
            }
        }

        internal bool KeyboardNavigation
        {
            get { return keyboardnavigation; }
            set
            {
                if (value != keyboardnavigation)
                {
                    // On a mode change with a focused item, the mouse hover is cleared, the
                    // focused tile is repainted, and all three tooltips are emptied.
                    if (Commns.ItemsC.Focused != null)
                    {
                        MouseOverControlIndex = -1;

                        ItemTile p = Commns.ItemsC.Focused.RenderingControl;
                        if (p != null)
                        {
                            p.Invalidate();
                        }
                        Commns.MW.MainToolTip.RemoveAll();
                        Commns.MW.previewBox.RemoveAll();
                        Commns.MW.keyboardToolTip.RemoveAll();
                    }
                }
                keyboardnavigation = value;
            }
        }

        internal void QueueFilterRefresh(bool fitems, bool ffirst, bool blb = true, bool sresort = false, bool ilb = true)
        {
            if (!Commns.isInitialized) return;
            // Flags build up across calls until filterTimer fires. filterActiveItems is ANDed, so
            // a single false keeps it false, while the other four are ORed, so a single true keeps
            // them true. Calls (true, false) then (false, true) leave filterActiveItems false and
            // focusFirst true.
            filterActiveItems &= fitems;
            focusFirst |= ffirst;
            buildListBox |= blb;
            smartResort |= sresort;
            includingFileListBox |= ilb;
            // Restarting the timer moves the pending refresh back by a full interval after each
            // call.
            filterTimer.Stop();
            filterTimer.Start();
        }
    }
}
