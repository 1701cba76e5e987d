/*
 * Creates new files from shell templates, zips and extracts archives through the Windows shell,
 * restores recycled items, and renames folders. Each piece of work reports back through
 * notifications in the main window's notify box. Extraction and renaming also register an undo
 * delegate and text in shared static fields for later undo. Zipping, extraction, restoring and
 * path processing run on new threads, each started with a small job object or a parameterless
 * method. The shared item list is read only under ItemsC.AllItemsLock, and items being extracted
 * are held in a read-locked or locked state until the shell copy ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;

using ShellLib;
using App;

using static CyteNo.MainWindow;
using static CyteNo.Commns;
using static System.IO.Path;
using static System.IO.File;

using Pair = System.Collections.Generic.KeyValuePair<string, string>;
using FileItem = App.ItemListView.FileItem;

namespace CyteNo
{
	public static partial class Handlers
	{
		#region ShellNew
		/// <summary>
		/// Fills NewFile according to the shell-new entry at NewFileIndex: it creates it empty,
		/// copies a template, writes stored bytes, or runs a command. It then opens the file when
		/// GoodName is set and marks it as created if it now exists.
		/// </summary>
		internal static void CreateNewFile(
			FileInfo NewFile, int NewFileIndex, bool GoodName)
		{
			try
			{
				string FileName = NewFile.FullName;

				if (MW.ShellNewList[NewFileIndex].Type ==
					ShellNewType.Folder)
				{
					using (NewFile.Create()) { }
				}
				else if (MW.ShellNewList[NewFileIndex].Type ==
					ShellNewType.FileName)
				{
					// NewInstruction is first tried as a full template path; otherwise it is
					// treated as a name looked up under four folders in turn, and the first folder
					// holding it wins.
					if (new FileInfo(MW.ShellNewList[NewFileIndex]
						.NewInstruction).Exists)
					{
						Copy(MW.ShellNewList[NewFileIndex].NewInstruction,
							FileName);
					}
					else
					{
						if (Exists(FileName = Combine(
								System.Environment.GetFolderPath(Environment
								.SpecialFolder.Windows),
							StringLookup.SafeString(1448),
							MW.ShellNewList[NewFileIndex].NewInstruction)))
						{
							Copy(FileName, NewFile.FullName);
						}
						else if (Exists(FileName = Combine(
							System.Environment.GetFolderPath(Environment
							.SpecialFolder.CommonTemplates),
							MW.ShellNewList[NewFileIndex].NewInstruction)))
						{
							Copy(FileName, NewFile.FullName);
						}
						else if (Exists(FileName = Combine(
							System.Environment.GetFolderPath(Environment
							.SpecialFolder.Templates),
							MW.ShellNewList[NewFileIndex].NewInstruction)))
						{
							Copy(FileName, NewFile.FullName);
						}
						else if (Exists(FileName = Combine(
							System.Environment.GetFolderPath(Environment
							.SpecialFolder.CommonApplicationData),
							StringLookup.SafeString(30662),
							MW.ShellNewList[NewFileIndex].NewInstruction)))
						{
							Copy(FileName, NewFile.FullName);
						}
						else
						{
							// No template was found anywhere, so the method leaves through the try
							// and skips both the open and the created-item marking below.
							return;
						}

						try
						{
							// A copied template keeps its own timestamp, so it is stamped with the
							// current time; a failure here is ignored and does not stop the open.
							File.SetLastWriteTime(NewFile.FullName, DateTime.Now);
						}
						catch { }
					}
				}
				else if (MW.ShellNewList[NewFileIndex].Type ==
					ShellNewType.Data)
				{
					using (BinaryWriter writer = new BinaryWriter(
						File.Open(NewFile.FullName, FileMode.Create)))
					{
						writer.Write(MW.ShellNewList[NewFileIndex]
							.BNewInstruction);
					}
				}
				else
				{
					// Command entries hold an executable followed by arguments; Index marks where
					// the executable part ends and the arguments begin.
					int Index = 0;

					if (!MW.ShellNewList[NewFileIndex].NewInstruction
						.StartsWith(StringLookup.SafeString(1775),
						StringComparison.Ordinal))
					{
						// An unquoted command is split at the first occurrence of the separator
						// string; if it is absent, IndexOf gives -1, the Substring calls below
						// throw, and the outer catch reports it.
						Index = MW.ShellNewList[NewFileIndex].NewInstruction
							.IndexOf(StringLookup.SafeString(197));
					}
					else
					{
						// A quoted command is split just after its second double quote. For `"C:\a
						// b\x.exe" /n`, the closing quote is the 14th character, so Index becomes
						// 14, the executable part is `"C:\a b\x.exe"` and the arguments are ` /n`.
						char[] CharArray = MW.ShellNewList[NewFileIndex]
							.NewInstruction.ToCharArray();
						int QuotationMarkCount = 0;
						int Pos = 0;

						foreach (char oChar in CharArray)
						{
							Pos++;

							if (oChar == '"')
							{
								QuotationMarkCount++;
							}

							// With fewer than two quotes Index stays 0, which leaves the
							// executable part empty and the whole string as arguments.
							if (QuotationMarkCount == 2)
							{
								Index = Pos;
								break;
							}
						}
					}

					// The placeholder in the arguments is replaced with the new file's full path
					// before the split at Index.
					string Arg = MW.ShellNewList[NewFileIndex]
						.NewInstruction.Replace(StringLookup.SafeString(30717),
						NewFile.FullName).Substring(Index);
					string Instruction = MW.ShellNewList[NewFileIndex]
						.NewInstruction.Substring(0, Index);

					ProcessStartInfo ProcessInfo = new ProcessStartInfo();
					ProcessInfo.Arguments = Arg;
					ProcessInfo.FileName = Instruction;
					ProcessInfo.RedirectStandardOutput = true;
					ProcessInfo.UseShellExecute = false;
					ProcessInfo.CreateNoWindow = true;

					Process Proc = new Process();

					Proc.StartInfo = ProcessInfo;
					// The process is started without waiting for it to finish; a start failure is
					// swallowed, and the method still goes on to open the file.
					try { Proc.Start(); }
					catch { }
				}

				if (GoodName)
				{
					OpenPath(NewFile.FullName);
				}
			}
			catch (Exception Ex)
			{
				ReportException(Ex, true);
			}

			// This check runs even after an exception was reported, so a partly created file is
			// still marked as created.
			if (Commns.Exists(NewFile.FullName))
			{
				SetCreatedItems(new List<string> { NewFile.FullName });
			}
		}
        #endregion

        #region Zip Necessities
        /// <summary>
        /// Builds an archive path next to the focused item and names it after that item;
        /// GetNotExistingName picks a variant that no existing file in the folder uses.
        /// </summary>
        internal static void ArchiveSelectedItems()
        {
            string ZipFullPath = Path.Combine(
                    Path.GetDirectoryName(ItemsC.Focused.File.FullName),
                    GetNotExistingName(Path.GetDirectoryName(ItemsC.Focused.File.FullName),
                    Path.GetFileNameWithoutExtension(ItemsC.Focused.File.Name),
                    StringLookup.SafeString(1523)) + StringLookup.SafeString(1523));
            // Each selected item is passed by its path key, and the zipping runs in the
            // background.
            ArchiveFiles(ZipFullPath, ItemsC.Selected.Select(GetItemPathKey).ToArray(), true);
            SelectAll(true);
        }

        /// <summary>
        /// FileToBeFocused is set before the archive exists so the listing can focus the archive
        /// when it appears. The empty archive is created from the zip template before any file is
        /// added.
        /// </summary>
        internal static void ArchiveFiles(string ZipFilePath,
                                        string[] Files,
                                                bool inBackground = true)
        {
            ItemsC.FileToBeFocused = ZipFilePath;
            CreateFromTemplate(new FileInfo(ZipFilePath), ZipIndex);

            if (inBackground)
            {
                ZipFilesInBackground(ZipFilePath, Files);
            }
            else
            {
                CopyFilesWithShell(ZipFilePath, Files);
            }
        }

        /// <summary>
        /// ZipJob carries the path and file list to the new thread; the thread is started and not
        /// joined, so the caller returns at once.
        /// </summary>
        internal static void ZipFilesInBackground(string ZipFilePath, string[] files)
        {
            Thread NewThread;
            ZipJob AsClass = new ZipJob();
            AsClass.ZipFilePath = ZipFilePath;
            AsClass.files = files;

            NewThread = new Thread(AsClass.ThreadStart);
            NewThread.Start();
        }

        /// <summary>
        /// Adds each file to the archive in turn through the shell. The archive folder and the
        /// shell object are released in finally, whether or not a copy failed.
        /// </summary>
        private static void CopyFilesWithShell(string ZipFilePath, string[] files)
        {
            Shell32.Shell shell = new Shell32.Shell();
            Shell32.Folder ZipFile = null;

            try
            {
                ZipFile = shell.NameSpace(ZipFilePath);

                foreach (String filePath in files)
                {
                    // The copy runs asynchronously inside the shell, so completion is detected by
                    // polling until the archive's item count grows past the count taken before
                    // this file was added, or until the archive holds an entry of the file's
                    // name (one it held already is replaced, and the count stays).
                    int Count = ZipFile.Items().Count;
                    ZipFile.CopyHere(filePath, 20);
                    do
                    {
                        Thread.Sleep(500);
                    } while (ZipFile.Items().Count <= Count && ZipFile.ParseName(GetFileName(filePath)) == null);
                }
            }
            catch (Exception Ex)
            {
                ReportException(Ex, false);
            }
            finally
            {
                // ZipFile may still be null here if NameSpace threw.
                ReleaseComObject(shell, ZipFile, null);
            }
		}
        #endregion

        #region ExtractArchive Necessities
        /// <summary>
        /// Extraction runs on a new thread with its arguments carried by ExtractJob;
        /// SelectAll(false) is called on the calling thread before that thread starts.
        /// </summary>
        internal static void ExtractZipInBackground(string ZipFilePath,
													string DestinationPath,
													bool delete = false)
		{
            Thread NewThread;
            ExtractJob AsClass = new ExtractJob();
            AsClass.ZipFilePath = ZipFilePath;
            AsClass.DestinationPath = DestinationPath;
            AsClass.delete = delete;

            SelectAll(false);

            NewThread = new Thread(AsClass.ThreadStart);
            NewThread.Start();
        }

        /// <summary>
        /// Extracts the archive into a new folder named after it inside DestinationPath, and
        /// deletes the archive afterwards when delete is set.
        /// </summary>
        private static void ExtractZipWithShell(	string ZipFilePath, 
											string DestinationPath,
                                            bool delete)
        {
            FileItem[] ZipFileItems;

            FileItem[] ExtractedFolderItems = null;

            // The archive's list item is looked up under the list lock; when it is not listed, a
            // standalone item is built so it can still be read-locked.
            lock (ItemsC.AllItemsLock)
            {
                FileItem ZipFile = ItemsC.AllItems.Find(
							itm => itm.File.FullName == ZipFilePath);

                if (ZipFile == null)
                    ZipFile = CreateFileItem(ZipFilePath);

                ZipFileItems = new FileItem[] { ZipFile };
            }

            SetReadLockedState(ref ZipFileItems, true);

            Shell32.Shell shell = new Shell32.Shell();
            Shell32.Folder ZipFile_File = null;
			Shell32.Folder destinationDirectory = null;
            
            FileItem ExtractedFolderItem = null;

            try
            {
                // A folder name that does not exist yet is chosen from the archive name without
                // its extension; the empty third argument means no extension is appended.
                String destinationPathFinal = Combine(DestinationPath,
					GetNotExistingName(DestinationPath,
					GetFileNameWithoutExtension(ZipFilePath), ""));

                try
                {
                    string newPath = Combine(destinationPathFinal);
					Directory.CreateDirectory(newPath);
                    
                }
                catch (Exception Ex)
                {
                    ReleaseComObject(shell);

                    ReportException(Ex, true);

                    // Returning here still runs the finally block, which clears the archive's read
                    // lock.
                    return;
                }

                destinationDirectory = shell.NameSpace(destinationPathFinal);
                // Waits for the new folder to show up in the item list so it can be revealed and
                // locked. The loop polls every 50 ms and gives up after 5000 tries, about 250
                // seconds.
                int ItemFoundSafetyCount = 0;

                while (true)
                {
                    if (++ItemFoundSafetyCount > 5000)
                        break;
                    
                    bool TookLock = false;
                    
                    try
                    {
						// The lock is taken with Monitor.Enter and a TookLock flag so it is
						// released only if it was actually acquired.
						Monitor.Enter(ItemsC.AllItemsLock, ref TookLock);

                        ExtractedFolderItem = ItemsC.AllItems.Find(
							itm => itm.File.FullName == destinationPathFinal);
                    }
                    finally { if (TookLock) Monitor.Exit(ItemsC.AllItemsLock); }

                    if (ExtractedFolderItem != null)
                    {
                        break;
                    }

                    Thread.Sleep(50);
                }

                if (ExtractedFolderItem != null)
                {
					ExtractedFolderItems = new FileItem[] { ExtractedFolderItem };
                    ItemsC.RevealItem(ExtractedFolderItem);
					SetLockedState(ref ExtractedFolderItems, true);
				}

                // If the shell could not open the new folder, the entries are copied straight into
                // DestinationPath instead.
                if (destinationDirectory == null)
                {
                    destinationDirectory = shell.NameSpace(DestinationPath);
                }

                ZipFile_File = shell.NameSpace(ZipFilePath);

                foreach (Shell32.FolderItem FileInArchive in ZipFile_File.Items())
                {
                    try
                    {
                        // A failed entry is reported and clears delete, so the archive is kept
                        // when any part of the extraction fails.
                        destinationDirectory.CopyHere(FileInArchive, 20);
                    }
                    catch (Exception Ex)
                    {
                        ReportException(Ex, false);
                        delete = false;
                    }
                }

                // The notification offers CleanExtractedZip as its undo button, and the same
                // delegate becomes the global undo action.
                NotificationItem HD = new NotificationItem()
                {
                    Text = GetFileNameWithoutExtension(ZipFilePath) + 
						StringLookup.SafeString(197) +
                        UiStrings.ExctractedMessage
						+ StringLookup.SafeString(197) +
                        ShortenPath(GetDirectoryName(destinationPathFinal)),
                    Icon = ImageResources.undo,
                    ButtonText = UiStrings.Undo,
                    ButtonDelegate = 
					UndoDelegate = CleanExtractedZip,
                    Type = NotifyBoxType.NoMute
                };

                MW.notifyBox.AddMessage(HD);

                UndoText = UiStrings.UndoExtract;
				// These shared fields record what the undo has to remove and restore: the
				// extracted folder, the source archive, and whether the archive is being deleted.
				extractedZipFolder = destinationPathFinal;
				sourceZipFolder = ZipFilePath;
				isZipDeleted = delete;
				
            }
            catch (Exception Ex)
            {
                ReportException(Ex, false);
                delete = false;
            }
            finally
            {
                SetReadLockedState(ref ZipFileItems, false);

                if (ZipFile_File != null)
                    ReleaseComObject(ZipFile_File);
                if (destinationDirectory != null)
                    ReleaseComObject(destinationDirectory);
                ReleaseComObject(shell);

                if (ExtractedFolderItems != null)
                {
                    SetLockedState(ref ExtractedFolderItems, false);
                }
            }

            // The delete runs only when every entry was extracted: not when extraction failed
            // and logged an exception, nor when the destination folder could not be created.
            if (delete)
            {
                DeletePathsAsync(new string[] { ZipFilePath },
                        true, true, true);
            }
        }
        #endregion
        /// <summary>
        /// Opens the folder the focused recycle-bin item was deleted from; the cast fails unless
        /// the focused item is a DeletedItem. The tab's access time is updated before the switch.
        /// </summary>
        internal static void OpenOriginalFolder()
        {
            MW.SelectedTab.LastAccess = DateTime.Now;

            MW.NewCurrentCollection(
                new MainWindow.CollectionDescriptor(Path.GetDirectoryName(
                    ((ItemListView.DeletedItem)ItemsC.Focused).FullNameDeleted)),
                false, false, false);
        }

        #region RecycleBin
        /// <summary>
        /// The restore thread is set to a single-threaded apartment before it starts, since
        /// SetApartmentState has no effect once the thread is running.
        /// </summary>
        internal static void RestoreSelectedInBackground()
        {
            Thread NewThread = new Thread(RestoreSelectedItems);
            NewThread.SetApartmentState(ApartmentState.STA);
            NewThread.Start();
        }

        
        /// <summary>
        /// Moves each recycled item back to its recorded original path, one shell operation per
        /// item, renaming on collision. It then announces the originals that now exist.
        /// </summary>
        private static void RestoreDeletedItems(FileItem[] icons)
        {
            ShellFileOperation Shell = new ShellFileOperation();

            int Item;

            try
            {
                for (Item = 0; Item < icons.Count(); Item++)
                {
                    Shell.SourceFiles = new string[] { icons[Item].File.FullName };
                    Shell.DestFiles = new string[] { ((ItemListView.DeletedItem)icons[Item]).FullNameDeleted };

                    Shell.Operation = ShellFileOperation.FileOperations.FO_MOVE;
                    Shell.OperationFlags =
                        ShellFileOperation.ShellFileOperationFlags.FOF_RENAMEONCOLLISION;

                    Shell.DoOperation();
                }

                // restoredItems is rebuilt under its lock because the Select notification button
                // reads it later.
                lock (restoredItemsLocker)
                {
                    restoredItems = icons
                        .Select(GetDeletedItemName)
                        .Where(IsPathAvailable)
                            .ToList();

                    if (restoredItems.Count > 0)
                    {
                        NotificationItem HD = new NotificationItem()
                        {
                            Type = NotifyBoxType.NoMute,
                            Icon = SystemIcons.Information,
                            Text = BuildNotificationText(restoredItems,
                                UiStrings.RestoredFromRecycleBin, true, false),
                            ButtonText = UiStrings.Select,
                            ButtonDelegate = OpenRestoredItems
                        };

                        MW.notifyBox.AddMessage(HD);
                    }
                }
            }
            catch { }
        }
        #endregion

        #region Rename
        /// <summary>
        /// Returns 0 on success, 1 when the move throws, 2 when newName is taken by a listed item,
        /// and 3 when it exists but is not listed. With SetUndo, it posts a notification and
        /// records an undo, unless restoreName is set.
        /// </summary>
        internal static int RenameDirectory(string givenName, string newName,
			bool SetUndo = false, string restoreName = "")
        {
			if (Commns.Exists(newName))
			{
				// A rename that changes only letter case hits the existing-path check, so it goes
				// through a temporary unused name in two steps. Only the second step records the
				// undo, and the original name is passed along for its message.
				if (string.Equals(givenName, newName, StringComparison.OrdinalIgnoreCase))
				{
					string temporaryName = Combine(GetDirectoryName(givenName), GetNotExistingName(
						GetDirectoryName(givenName), GetFileName(givenName), ""));

					int renameError = RenameDirectory(givenName, temporaryName);

					if (renameError == 0)
					{
						renameError = RenameDirectory(temporaryName, newName, true, givenName);

						if (renameError != 0)
						{
							// If the second step fails, the folder is moved back from the
							// temporary name to its original name.
							RenameDirectory(temporaryName, givenName);
						}
					}

					return renameError;
				}

				FileItem existing = null;

				lock (ItemsC.AllItemsLock)
				{
					existing = ItemsC.AllItems
						.Find(itm => string.Equals(itm.File.FullName, newName));
				}

				if (existing != null)
				{
					NotificationItem HD = new NotificationItem
					{
						Icon = SystemIcons.Error,
						Text = UiStrings.WrapHint(newName),
						Type = NotifyBoxType.Mute
					};

					MW.notifyBox.AddMessage(HD);

					SystemSounds.Beep.Play();

					return 2;

				}
				else
				{
					return 3;
				}
			}

			try
			{
				Directory.Move(givenName, newName);

				if (SetUndo)
				{
					NotificationItem HD = new NotificationItem();

					// An empty restoreName means a plain rename, which stores a single pair for
					// StartRenameUndo. A set restoreName comes from the case-only path: it posts
					// no undo and shows the original name in the message.
					if (restoreName.Length == 0)
					{
						lock (renameUndoLock)
						{
							renameUndo = new List<Pair>()
							{
								new Pair(givenName, newName)
							};
						}
						HD.ButtonText = UiStrings.Undo;

                        HD.ButtonDelegate = UndoDelegate = StartRenameUndo;

						UndoText = UiStrings.UndoRename;
						HD.Icon = ImageResources.undo;
					}
					else
					{
						givenName = restoreName;
						HD.Icon = SystemIcons.Information;
					}

					HD.Text = GetFileName(givenName) + 
						StringLookup.SafeString(197) + 
						UiStrings.RenamedMessage
						+ StringLookup.SafeString(197) +
						GetFileName(newName);
					HD.Type = NotifyBoxType.NoMute;

					// Mute notifications, such as the name-taken error above, are cleared once a
					// rename succeeds.
					MW.notifyBox.RemoveByType(NotifyBoxType.Mute);

					MW.notifyBox.AddMessage(HD);
				}

				return 0;
			}
			catch (Exception Ex)
			{
				ReportException(Ex, true);

				return 1;
			}
		}
        #endregion

        #region Path
        /// <summary>
        /// PathJob carries the path to a new thread, which is started and not joined.
        /// </summary>
        internal static void ProcessPathInBackground(string path)
        {
            Thread NewThread;
            PathJob AsClass = new PathJob();
            AsClass.path = path;

            NewThread = new Thread(AsClass.ThreadStart);
            NewThread.Start();
        }
        #endregion
    }
}
