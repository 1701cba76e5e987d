/*
 * Records per-path usage counts in the entity store, decides whether items may be shown,
 * bookmarked or moved, opens paths through the shell, and probes the registry for shell handlers.
 * Drag and drop is split into two steps. HandleDragEnter computes isDragMovePossible and
 * preferedDragDropEffect on Commns.ItemsC once per drag entry. HandleDragOver then rereads them on
 * each move, through GetDragEffect, together with the Control key. HandleQueryContinueDrag cancels
 * the drag and restores the sidebar node colours. HasShellExtensions leaves the last key it opened
 * in Commns.ItemsC.RegKeyExtension and starts RegKeyExtensionTimer whichever way it exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.WindowsAPICodePack.Shell;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Data.Objects;
using System.Drawing.Imaging;
using System.Data.Objects.DataClasses;
using Microsoft.Win32;
using System.Security.Cryptography;
using CyteNo.Properties;

namespace CyteNo {
   public static partial class Handlers {

      /// <summary>
      /// Does nothing when the RecordStatistics setting is off. When MW reports InvokeRequired, the
      /// caller is on a thread other than the window's, so the save runs inline. Otherwise a new
      /// thread does the database work, so the caller never waits on it.
      /// </summary>
      internal static void RecordStatisticAsync(string source, string target, byte operation) {
         Thread thread;
         if (!Settings.Default.RecordStatistics) {
            return;
         }
         if (Commns.MW.InvokeRequired) {
            SaveStatistic(source, target, operation);
         }
         else {
            thread = new Thread(() => SaveStatistic(source, target, operation));
            thread.Start();
         }
      }

      private static void SaveStatistic(string source, string target, byte operation) {
         statistics statistic;
         try {
            // Every call through this method takes EOCLocker, so two saves in this process cannot
            // both read the same Max(id) and insert rows with equal ids.
            lock (Commns.EOCLocker) {
               using (EntityObjectContext context = new EntityObjectContext(Commns.EntityConnectionString)) {
                  // A row is keyed by the (From, To, OperationType) triple. A repeat event only
                  // bumps Frequency and LastEventTime instead of adding a row.
                  statistic = context.statistics.FirstOrDefault(S => S.From == source && S.To == target && S.OperationType == operation);
                  if (statistic == null) {
                     statistic = new statistics();
                     statistic.From = source;
                     statistic.To = target;
                     // Ids are assigned by hand as the current maximum plus one, and 0 for an
                     // empty table. For example, existing ids 0, 1 and 4 give the new row id 5.
                     if (context.statistics.Any()) {
                        statistic.id = context.statistics.Max(S => S.id) + 1;
                     }
                     else {
                        statistic.id = 0;
                     }
                     statistic.OperationType = operation;
                     statistic.Frequency = 1;
                     statistic.LastEventTime = DateTime.Now;
                     context.statistics.AddObject(statistic);
                  }
                  else {
                     statistic.Frequency = statistic.Frequency + 1;
                     statistic.LastEventTime = DateTime.Now;
                  }
                  // Any failure, including in SaveChanges, is swallowed by the empty catch below,
                  // so a statistic that cannot be written is silently dropped.
                  context.SaveChanges();
               }
            }
         }
         catch {
         }
      }

      /// <summary>
      /// Turns on system-file display, rebuilds the item list and selects everything. It then
      /// focuses the first rendered item, but only when ActiveItems is non-empty.
      /// </summary>
      private static void ShowSystemFiles() {
         Commns.ItemsC.showSystemFilesNow = true;
         Commns.ItemsC.RebuildItemList(false, false, false, true);
         Handlers.SelectAll(true);
         if (Commns.ItemsC.ActiveItems.Count > 0) {
            Commns.ItemsC.Rendered[0].Focus();
         }
      }

      /// <summary>
      /// Items inside the Recycle collection are never displayable. Outside it, a path on a CD-ROM
      /// drive is rejected unless it starts with localized string 215.
      /// </summary>
      internal static bool IsDisplayableItem(FileSystemInfo item) {
         if (Commns.MW.CurrentCollection != null && Commns.MW.CurrentCollection.Type == CollectionType.Recycle) {
            return false;
         }
         if (!item.FullName.StartsWith(App.Localizer.GetString(215), StringComparison.Ordinal) && new DriveInfo(Path.GetPathRoot(item.FullName)).DriveType == DriveType.CDRom) {
            return false;
         }
         return true;
      }

      internal static bool IsBookmarkableItem(FileSystemInfo item) {
         if (Commns.MW.CurrentCollection != null && Commns.MW.CurrentCollection.Type == CollectionType.Recycle) {
            return false;
         }
         // Same test as IsDisplayableItem, but for removable drives, and the AllBookmarkable
         // setting lifts the restriction.
         if (!item.FullName.StartsWith(App.Localizer.GetString(215), StringComparison.Ordinal) && new DriveInfo(Path.GetPathRoot(item.FullName)).DriveType == DriveType.Removable && !Settings.Default.AllBookmarkable) {
            return false;
         }
         return true;
      }

      internal static void OpenPathAsync(string path) {
         Thread thread;
         // The shell launch and the statistic write run on a separate thread so the caller is not
         // blocked while the target process starts.
         thread = new Thread(() => OpenPath(path));
         thread.Start();
      }

      private static void OpenPath(string path) {
         ProcessStartInfo startInfo;
         startInfo = new ProcessStartInfo();
         startInfo.UseShellExecute = true;
         startInfo.FileName = path;
         startInfo.ErrorDialog = false;
         // The shell verb comes from the EditVerb setting. ErrorDialog is off, so a failed launch
         // surfaces as an exception rather than a system dialog.
         startInfo.Verb = Settings.Default.EditVerb;
         Process process = new Process();
         process.StartInfo = startInfo;
         try {
            process.Start();
         }
         catch {
            // When the shell cannot start the path, the app's own handler for that file item opens
            // it instead.
            App.ItemListView.FileItem item = Commns.CreateFileItem(path);
            item.handler.Open(item);
         }
         // Logged as operation 1, with the folder as source and the file name as target, after
         // either launch path.
         RecordStatisticAsync(Path.GetDirectoryName(path), Path.GetFileName(path), 1);
      }

      internal static bool HasFileOutsideArchive(List<App.ItemListView.FileItem> items) {
         bool result;
         result = false;
         foreach (App.ItemListView.FileItem current in items) {
            // Stops at the first item that is both absent from the Archive (FindDirIndex gives -1)
            // and in a special location. An empty list yields false.
            if (Commns.FindDirIndex(current.File.FullName, Commns.MW.Archive) == -1 && Commns.IsSpecialLocation(current.File.FullName)) {
               result = true;
               break;
            }
         }
         return result;
      }

      internal static bool IsCopyOnlyDrop(string[] sources, string destination) {
         // The delegates are created on first use and cached in static fields for later calls.
         if (PathKeySelector == null) {
            PathKeySelector = new Func<string, string>(GetParentFolderPath);
         }
         // Copy is forced when any source's parent folder equals the destination exactly
         // (case-sensitive). It is also forced when the destination is an existing file ending
         // with localized string 1523.
         if (sources.AsEnumerable().Select(PathKeySelector).Contains(destination) || File.Exists(destination) && destination.EndsWith(App.Localizer.GetString(1523), StringComparison.OrdinalIgnoreCase)) {
            return true;
         }
         if (IsExcludedPath == null) {
            IsExcludedPath = new Func<string, bool>(IsReadOnlyPath);
         }
         bool noSourceExcluded = !sources.Any(IsExcludedPath);
         bool destinationNotSpecial = !Commns.IsSpecialLocation(destination);
         string destinationRoot = GetDestinationRoot(destination);
         // With no excluded source and a non-special destination, a move is allowed. If exactly
         // one of the two conditions fails, copy is forced.
         if (noSourceExcluded && destinationNotSpecial) {
            return false;
         }
         if (noSourceExcluded != destinationNotSpecial) {
            return true;
         }
         if (DestinationRootSelector == null) {
            DestinationRootSelector = new Func<string, string>(GetPathRoot);
         }
         // When both conditions fail, copy is forced if any source root differs from the
         // destination root, ignoring case. For example, sources C:\a\x and D:\b\y dropped on
         // C:\dst give roots C:\ and D:\; D:\ differs, so the result is true.
         return sources.AsEnumerable().Select(DestinationRootSelector).Distinct().Any(root => !string.Equals(root, destinationRoot, StringComparison.OrdinalIgnoreCase));
      }

      private static string GetDestinationRoot(string path) {
         // Paths with localized prefix 215 take their root from the first match of pattern 30435;
         // no match yields an empty string. Every other path uses Path.GetPathRoot.
         if (path.StartsWith(App.Localizer.GetString(215))) {
            return Regex.Match(path, App.Localizer.GetString(30435)).Value;
         }
         return Path.GetPathRoot(path);
      }

      /// <summary>
      /// The Control key flips the preferred effect. For example, with Move preferred, Control held
      /// and Copy allowed, the result is Copy. Move is returned only when isDragMovePossible is
      /// set, and, when Copy is preferred, only if the source also allows Move.
      /// </summary>
      internal static DragDropEffects GetDragEffect(bool copyPreferred, bool controlPressed, DragDropEffects allowedEffects) {
         if (copyPreferred) {
            if (Commns.ItemsC.isDragMovePossible && controlPressed && (allowedEffects & DragDropEffects.Move) == DragDropEffects.Move) {
               return DragDropEffects.Move;
            }
            return DragDropEffects.Copy;
         }
         if (!Commns.ItemsC.isDragMovePossible || (controlPressed && (allowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)) {
            return DragDropEffects.Copy;
         }
         return DragDropEffects.Move;
      }

      internal static void HandleDragEnter(object sender, DragEventArgs e, string destination) {
         // The drop must be acceptable and the source must offer Copy or Move. Otherwise the
         // effect is set to None, and HandleDragOver keeps it at None for the rest of the drag.
         if (CanAcceptDrop(destination, e.Data) && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy || (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)) {
            string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (IsUnmovablePath == null) {
               IsUnmovablePath = new Func<string, bool>(IsOpticalDrivePath);
            }
            // A single optical-drive path among the sources makes the whole drag copy-only.
            Commns.ItemsC.isDragMovePossible = !paths.Any(IsUnmovablePath);
            if (Commns.ItemsC.isDragMovePossible) {
               if (IsCopyOnlyDrop(paths, destination)) {
                  Commns.ItemsC.preferedDragDropEffect = DragDropEffects.Copy;
               }
               else {
                  Commns.ItemsC.preferedDragDropEffect = DragDropEffects.Move;
               }
            }
            else {
               Commns.ItemsC.preferedDragDropEffect = DragDropEffects.Copy;
            }
         }
         else {
            Commns.ItemsC.preferedDragDropEffect = DragDropEffects.None;
         }
         // The mouse buttons are recorded on every entry, whether or not the drop is accepted.
         Commns.ItemsC.DragButton = Control.MouseButtons;
      }

      internal static void HandleDragOver(object sender, ref DragEventArgs e) {
         if (Commns.ItemsC.preferedDragDropEffect == DragDropEffects.None) {
            e.Effect = DragDropEffects.None;
         }
         else {
            // The effect is recomputed on each move, so pressing or releasing Control mid-drag
            // changes it.
            e.Effect = GetDragEffect(Commns.ItemsC.preferedDragDropEffect == DragDropEffects.Copy, Control.ModifierKeys == Keys.Control, e.AllowedEffect);
         }
      }

      internal static void HandleQueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
         // Cancels when both mouse buttons are down or Escape is pressed. It also cancels when all
         // buttons are released while the sender is not an ItemTile, or while the action is
         // already Cancel.
         if (Control.MouseButtons == (System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right) || e.EscapePressed || (Control.MouseButtons == System.Windows.Forms.MouseButtons.None && (!(sender is ItemTile) || e.Action == System.Windows.Forms.DragAction.Cancel))) {
            e.Action = System.Windows.Forms.DragAction.Cancel;
            if (Commns.MW.PreviousSelectedNode != null) {
               // Restores the highlighted sidebar node to its saved colours and clears the
               // reference so it is not restored twice.
               Commns.MW.PreviousSelectedNode.ForeColor = ((HistoryTreeNode)Commns.MW.PreviousSelectedNode).OriginalForeColor;
               Commns.MW.PreviousSelectedNode.BackColor = Commns.SidebarColor;
               Commns.MW.PreviousSelectedNode = null;
            }
         }
      }

      /// <summary>
      /// Looks for subkey 30477 or 30500 under a 30462 subkey, trying four HKCR locations in turn.
      /// These are the extension key, the 30577 branch for the extension, and the 30577 branch for
      /// the extension's 30622 value. The last is the ProgID in the extension's default value, or,
      /// when that has no 30462 key, the ProgID named by its 30649 subkey's default value. Any
      /// exception ends the search with the result reached so far.
      /// </summary>
      internal static bool HasShellExtensions(string extension) {
         bool result = false;
         try {
            try {
               Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(Path.Combine(extension, App.Localizer.GetString(30462)));
               if (Commns.ItemsC.RegKeyExtension != null && (Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30477)) != null || Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30500)) != null)) {
                  return true;
               }
               Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(Path.Combine(App.Localizer.GetString(30577), extension, App.Localizer.GetString(30462)));
               if (Commns.ItemsC.RegKeyExtension != null && (Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30477)) != null || Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30500)) != null)) {
                  return true;
               }
               Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(extension);
               if (Commns.ItemsC.RegKeyExtension != null) {
                  object perceived = Commns.ItemsC.RegKeyExtension.GetValue(App.Localizer.GetString(30622));
                  if (perceived != null) {
                     Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(Path.Combine(App.Localizer.GetString(30577), (string)perceived, App.Localizer.GetString(30462)));
                     if (Commns.ItemsC.RegKeyExtension != null && (Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30477)) != null || Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30500)) != null)) {
                        result = true;
                     }
                  }
               }
               if (!result) {
                  Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(extension);
                  object value;
                  if (Commns.ItemsC.RegKeyExtension != null && (value = Commns.ItemsC.RegKeyExtension.GetValue(string.Empty)) != null) {
                     Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(Path.Combine((string)value, App.Localizer.GetString(30462)));
                     if (Commns.ItemsC.RegKeyExtension == null) {
                        Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey((string)value);
                        Commns.ItemsC.RegKeyExtension = Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30649));
                        if (Commns.ItemsC.RegKeyExtension != null) {
                           value = Commns.ItemsC.RegKeyExtension.GetValue(string.Empty);
                           if (value != null) {
                              Commns.ItemsC.RegKeyExtension = Registry.ClassesRoot.OpenSubKey(Path.Combine((string)value, App.Localizer.GetString(30462)));
                              if (Commns.ItemsC.RegKeyExtension != null && (Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30477)) != null || Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30500)) != null)) {
                                 result = true;
                              }
                           }
                        }
                     }
                     // Rechecks whichever key the ProgID branch left open, so a direct ProgID
                     // 30462 key counts as a match here.
                     if (Commns.ItemsC.RegKeyExtension != null && (Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30477)) != null || Commns.ItemsC.RegKeyExtension.OpenSubKey(App.Localizer.GetString(30500)) != null)) {
                        result = true;
                     }
                  }
               }
            }
            catch {
            }
         }
         finally {
            // Runs on every exit, including the early returns above.
            Commns.ItemsC.RegKeyExtensionTimer.Start();
         }
         return result;
      }

      internal static bool HasExtensionHandlers(string extension) {
         string mimeFromExtension;
         mimeFromExtension = IconsCollection.GetMimeFromExtension(extension);
         // The registry probe runs only for image or video types. For other types it runs only
         // when ShowImageThumbnailsOnly is off and the OS major version is above 5; otherwise the
         // answer is false.
         if (string.Equals(mimeFromExtension, App.UiStrings.Images, StringComparison.Ordinal) || string.Equals(mimeFromExtension, App.UiStrings.Videos, StringComparison.Ordinal) || (!Settings.Default.ShowImageThumbnailsOnly && Environment.OSVersion.Version.Major > 5)) {
            return HasShellExtensions(extension);
         }
         return false;
      }

      internal static bool IsInDocumentDrive(string path) {
         KeyValuePair<string, string> documentDrive;
         lock (Commns.MyDocumentDrivesLocker) {
            // A default KeyValuePair has a null Key, so a null Key means no document-drive prefix
            // matched. The lock keeps MyDocumentDrives stable during the scan.
            documentDrive = Commns.MyDocumentDrives.FirstOrDefault(pair => path.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase));
            if (documentDrive.Key != null) {
               return true;
            }
         }
         // Outside the recycle view (or with no view yet), any fixed local drive counts, except
         // for paths with the localized prefix.
         if ((Commns.MW.CurrentCollection == null || Commns.MW.CurrentCollection.Type != CollectionType.Recycle) && !path.StartsWith(App.Localizer.GetString(215), StringComparison.Ordinal) && new DriveInfo(Path.GetPathRoot(path)).DriveType == DriveType.Fixed) {
            return true;
         }
         // As a last resort, a path under the user's Personal folder counts, compared without
         // regard to case.
         return path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringComparison.OrdinalIgnoreCase);
      }

      internal static bool TryCreateDirectory(string directoryPath) {
         // Returns false without trying when the path already exists.
         if (Commns.Exists(directoryPath)) {
            return false;
         }
         try {
            Directory.CreateDirectory(directoryPath);
            // Success is confirmed by a second existence check. The new path is then stored as a
            // fresh one-item createdItems list and handed to SetCreatedItems.
            if (Commns.Exists(directoryPath)) {
               createdItems = new List<string>();
               createdItems.Add(directoryPath);
               SetCreatedItems(createdItems);
               return true;
            }
         }
         catch (Exception ex) {
            // Exceptions are reported through ReportException, and the method then returns false.
            Commns.ReportException(ex, true);
         }
         return false;
      }

      internal static void CreateFromTemplate(FileInfo file, int templateIndex) {
         // Forwards to CreateNewFile with false as the third argument.
         Handlers.CreateNewFile(file, templateIndex, false);
      }
   }
}
