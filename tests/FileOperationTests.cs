/*
 * Drives the running main window through its buttons, menus, keys and simulated drag events on the
 * UI thread via program.Ui, then checks the results on disk, in the listed names, in the notices
 * and in the database. Each test makes its own folders with Folder, opens them with Open, and
 * selects tiles with Select before pressing a command. Open also waits until a FileSystemWatcher
 * exists for the folder, so files that the tests write afterwards are seen. The program does its
 * work in the background, so most checks after an action poll with WaitFor or Until rather than
 * assert at once. All tests share one program through the "Program" collection, so settings, the
 * Trash and the window's state carry from one test into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CyteNo;
using Xunit;
using static CyteNo.Tests.ProgramFixture;

namespace CyteNo.Tests
{
    /// <summary>
    /// File operations: the Recycle Bin, cut, copy and paste, the Archive, delete, rename, drag
    /// and drop, undo and the watchers' live refresh.
    /// </summary>
    [Collection("Program")]
    public sealed class FileOperationTests
    {
        /// <summary>
        /// The fixture that xUnit hands to every test of the "Program" collection; it holds the one
        /// MainWindow and the helpers for running code on its UI thread and polling for results.
        /// </summary>
        readonly ProgramFixture program;

        public FileOperationTests(ProgramFixture program)
        {
            this.program = program;
        }

        MainWindow Window { get { return program.Window; } }

        /// <summary>
        /// The freedesktop Trash under the fixture's home folder: deleted items are checked in its
        /// files folder and their .trashinfo records in its info folder.
        /// </summary>
        static readonly string Trash = Path.Combine(ProgramFixture.Home, ".local", "share", "Trash");

        /// <summary>Opens the folder as the program opens a folder it names (OpenOriginalFolder), and waits for its items and its watchers.</summary>
        void Open(string folder, params string[] names)
        {
            // The watcher must exist before a test changes files from outside, or the change would
            // go unseen; hence the second wait on the Watchers list.
            program.Open(folder, names);
            // The view's watchers (J37) are made in the background after the items are listed.
            program.WaitFor(() => Watchers.Any(w => w.Path == folder));
        }

        /// <summary>
        /// Reads the window's private Watchers list by reflection on every access, so each poll
        /// sees the list as it is at that moment; if the field is renamed, GetField returns null
        /// and the access throws.
        /// </summary>
        List<FileSystemWatcher> Watchers { get { return (List<FileSystemWatcher>)typeof(MainWindow).GetField("Watchers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window); } }

        /// <summary>Selects the listed items of these names, as a press on the first tile and Ctrl+presses on the others.</summary>
        void Select(params string[] names)
        {
            // Items are matched by file name in the order of the active list, so the first
            // matching item, not necessarily the first name given, gets the single-select press.
            program.Ui(() =>
            {
                var items = Commns.ItemsC.ActiveItems.Where(i => names.Contains(i.File.Name)).ToList();
                // The wait below needs the selection to equal the names exactly, so this first
                // press must leave nothing else selected; with no matching item, items[0] throws
                // ArgumentOutOfRangeException.
                Handlers.SelectOnly(items[0], true);
                foreach (var item in items.Skip(1)) item.Selected = true;
            });
            // Both sides are sorted before comparing, so the order in which the names are passed
            // doesn't matter.
            program.WaitFor(() => Commns.ItemsC.Selected.Select(i => i.File.Name).OrderBy(n => n).SequenceEqual(names.OrderBy(n => n)));
        }

        /// <summary>Presses the button with this text on a shown notice (one whose text holds the given text).</summary>
        void PressNotice(string button, string about = "")
        {
            // A notice matches only if it has a button with exactly this text; passing about
            // narrows the choice when several notices show the same button, as the delete test
            // picks its undo notice by the name binned.txt.
            Func<App.NotificationItem, bool> notice = m => m.Button != null && m.Button.Text == button && m.Text.Contains(about);
            // The wait runs outside the UI call so the notice has time to appear; the click then
            // goes to the first match.
            program.WaitFor(() => program.Messages().Any(notice));
            program.Ui(() => program.Messages().First(notice).Button.PerformClick());
        }

        [Fact]
        public void DeleteSendsToTheRecycleBinUndoesOrDeletesForGoodAfterOneWarning()
        {
            // A name ending in a slash is made as a folder, as the Directory.Exists checks on Box
            // below show.
            var folder = Folder("Delete", "binned.txt", "Box/", "kept.txt", "nuked.txt");
            Open(folder, "binned.txt", "Box", "kept.txt", "nuked.txt");
            // One file and one folder are deleted together, so the undo below has to restore both
            // kinds.
            Select("binned.txt", "Box");
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "kept.txt", "nuked.txt" }));
            // The delete moved both items into Trash/files under their own names instead of
            // removing them.
            Assert.True(File.Exists(Path.Combine(Trash, "files", "binned.txt")) && Directory.Exists(Path.Combine(Trash, "files", "Box")));
            // The notice's undo takes both back out of the Recycle Bin to their places.
            PressNotice(App.UiStrings.Undo, "binned.txt");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Box", "binned.txt", "kept.txt", "nuked.txt" }));
            Assert.True(File.Exists(Path.Combine(folder, "binned.txt")) && Directory.Exists(Path.Combine(folder, "Box")));
            Assert.False(File.Exists(Path.Combine(Trash, "files", "binned.txt")) || Directory.Exists(Path.Combine(Trash, "files", "Box")));

            // Cleared so that the permanent delete below shows its warning; the flag is read again
            // at the end to prove that the warning set it.
            program.Ui(() => CyteNo.Properties.Settings.Default.DeleteCompletlyWarningDisplayed = false);
            Select("nuked.txt");
            // The permanent delete is item 1 of the delete drop-down; the test depends on that
            // position.
            program.Ui(() => Window.fileMenu.deleteToolStripDropDown.Items[1].PerformClick());
            program.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == App.UiStrings.PermanentDeleteTitle));
            // Closing the warning, rather than answering it, still lets the delete go on, as the
            // next wait shows.
            program.Ui(() => Application.OpenForms.Cast<Form>().First(f => f.Text == App.UiStrings.PermanentDeleteTitle).Close());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "Box", "binned.txt", "kept.txt" }));
            // nuked.txt never reached the Trash: it was deleted for good.
            Assert.False(File.Exists(Path.Combine(Trash, "files", "nuked.txt")));
            // True means the warning is now marked as shown, so it won't come a second time.
            Assert.True(program.Ui(() => CyteNo.Properties.Settings.Default.DeleteCompletlyWarningDisplayed));
        }

        [Fact]
        public void DeletingATaggedItemDeletesItsTagLinksAndTheirEvents()
        {
            var folder = Folder("DeleteTagged", "tagged.txt", "other.txt");
            var path = Path.Combine(folder, "tagged.txt");
            Open(folder, "other.txt", "tagged.txt");
            // The reminder and the snooze tag chosen in the Tags drop-down: a link with an event for each.
            foreach (var tag in new[] { 2L, 3L })
            {
                // Each tag needs its own selection and menu click; MenuClick picks the drop-down
                // entry whose Tag holds that tag id.
                Select("tagged.txt");
                program.Ui(() => MenuClick(Window.tagsToolStripDropDownButton, e => (long)e.Tag == tag));
            }
            // Polls until the file has exactly two links, for tags 2 and 3, each with one event:
            // each label is the tag id and the event count, as in "2:1", sorted ordinally so the
            // order of insertion doesn't matter. The rows are loaded with ToList and then filtered
            // in memory.
            Until(() => Database(db => db.data.ToList().Where(d => d.files.path == path).Select(d => d.tagid + ":" + d.CriticalTimesEntries.Count()).OrderBy(l => l, StringComparer.Ordinal).SequenceEqual(new[] { "2:1", "3:1" })));
            // The link ids are saved before the delete, since afterwards these rows can no longer
            // be found through the file's path.
            var links = Database(db => db.data.ToList().Where(d => d.files.path == path).Select(d => (long?)d.id).ToArray());
            // Both events point back through DataItem to this file, one for each link.
            Assert.Equal(2, Database(db => db.CriticalTimes.ToList().Count(c => links.Contains(c.dataid) && c.DataItem.files.path == path)));

            Select("tagged.txt");
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "other.txt" }));
            // After the delete both links and both of their events are gone; this is polled, as
            // the list can update before the rows go.
            Until(() => Database(db => !db.data.ToList().Any(d => links.Contains(d.id)) && !db.CriticalTimes.ToList().Any(c => links.Contains(c.dataid))));

            // A file that the delete can't take (its name is too long for the Recycle Bin's record) keeps its links.
            var kept = new string('k', 246) + ".txt";
            // 246 letters plus ".txt" make a 250-character name; its Trash record would be named
            // 260 characters (".trashinfo" adds 10), more than the 255 bytes that most Linux file
            // systems allow in a name.
            var keptPath = Path.Combine(folder, kept);
            File.WriteAllText(keptPath, "");
            // The new file shows through the watcher alone, without reopening the folder.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { kept, "other.txt" }));
            Select(kept);
            program.Ui(() => MenuClick(Window.tagsToolStripDropDownButton, e => (long)e.Tag == 2L));
            Until(() => Database(db => db.data.ToList().Any(d => d.files.path == keptPath)));
            // Deleted together with other.txt, so the delete goes through for one item and fails
            // for the other.
            Select(kept, "other.txt");
            // The item object is kept so that its Locked flag can be checked after the delete.
            var item = program.Ui(() => Commns.ItemsC.Selected.Single(i => i.File.Name == kept));
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            // Waiting for Locked to clear lets the delete finish before the database is read; only
            // other.txt is gone from the list.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { kept }) && !item.Locked);
            // The item that stayed keeps its tag link.
            Assert.True(Database(db => db.data.ToList().Any(d => d.files.path == keptPath)));
        }

        [Fact]
        public void RecycleBinListsOpensTheOriginalLocationAndRestores()
        {
            var folder = Folder("Recycle", "back.txt", "lost.txt", "erased.txt");
            Open(folder, "back.txt", "lost.txt", "erased.txt");
            Select("back.txt", "lost.txt", "erased.txt");
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            // All three items went to the Trash, so the view is empty.
            program.WaitFor(() => program.ListedNames().Length == 0);

            // Contains rather than an exact list is used below, since the Trash is shared and
            // other tests may have left items in it.
            program.ClickNode(program.Ui(() => Window.recycleTreeNode));
            program.WaitFor(() => Window.CurrentCollection.Type == CollectionType.Recycle && new[] { "back.txt", "lost.txt", "erased.txt" }.All(program.ListedNames().Contains));
            // Deleting in the Recycle Bin deletes for good.
            program.Ui(() => CyteNo.Properties.Settings.Default.DeleteCompletlyWarningDisplayed = true);
            Select("erased.txt");
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            program.WaitFor(() => !program.ListedNames().Contains("erased.txt"));
            // Both the item in Trash/files and its record in Trash/info are gone.
            Assert.False(File.Exists(Path.Combine(Trash, "files", "erased.txt")) || File.Exists(Path.Combine(Trash, "info", "erased.txt.trashinfo")));

            Select("back.txt");
            program.Ui(() => Window.openOriginalLocation.PerformClick());
            // The view becomes a collection of exactly one folder: the one back.txt was deleted
            // from.
            program.WaitFor(() => Window.CurrentCollection.Collection.Count == 1 && Window.CurrentCollection.Collection[0].Directory == folder);

            program.ClickNode(program.Ui(() => Window.recycleTreeNode));
            program.WaitFor(() => Window.CurrentCollection.Type == CollectionType.Recycle && program.ListedNames().Contains("back.txt"));
            Select("back.txt");
            program.Ui(() => Window.restoreButton.PerformClick());
            // Restore puts the file back in its folder and takes it off the Recycle Bin list.
            program.WaitFor(() => File.Exists(Path.Combine(folder, "back.txt")) && !program.ListedNames().Contains("back.txt"));

            // Empty, in the Recycle Bin node's menu, leaves the Trash and the view empty.
            program.Ui(() => Window.emptyRecycleBinToolStripMenuItemTV.PerformClick());
            program.WaitFor(() => program.ListedNames().Length == 0);
            // Both Trash folders are empty on disk, not just the view.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Trash, "files")).Concat(Directory.GetFileSystemEntries(Path.Combine(Trash, "info"))));
        }

        [Fact]
        public void RecycledItemsUnusedFor90DaysArePurgedOncePerDay()
        {
            var folder = Folder("Purge", "old.txt", "recent.txt");
            Open(folder, "old.txt", "recent.txt");
            Select("old.txt", "recent.txt");
            program.Ui(() => Window.DeleteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().Length == 0);
            // Backdating old.txt's last access by 91 days puts it past the 90-day limit;
            // recent.txt keeps today's time.
            File.SetLastAccessTime(Path.Combine(Trash, "files", "old.txt"), DateTime.Today.AddDays(-91));

            // LastRecycleCheck set to yesterday makes today's check due, and the handler of the
            // tabsGroupingTimer is called directly instead of waiting for the timer.
            program.Ui(() =>
            {
                CyteNo.Properties.Settings.Default.CheckOldRecycle = true;
                CyteNo.Properties.Settings.Default.LastRecycleCheck = DateTime.Today.AddDays(-1);
                Call(Window, "RefreshTabGrouping", Window.tabsGroupingTimer, EventArgs.Empty);
            });
            // The purge removes both the item and its .trashinfo record.
            program.WaitFor(() => !File.Exists(Path.Combine(Trash, "files", "old.txt")) && !File.Exists(Path.Combine(Trash, "info", "old.txt.trashinfo")));
            // An item used within the 90 days stays in the Trash.
            Assert.True(File.Exists(Path.Combine(Trash, "files", "recent.txt")));
            // The check is stamped with today's date, so it won't run again the same day.
            program.WaitFor(() => CyteNo.Properties.Settings.Default.LastRecycleCheck == DateTime.Today);
        }
    
        [Fact]
        public void CopyAndCutItemsPasteIntoAnotherFolder()
        {
            var source = Folder("PasteFrom", "copied.txt", "cut.txt");
            var target = Folder("PasteTo");
            Open(source, "copied.txt", "cut.txt");
            Select("copied.txt");
            program.Ui(() => Window.copyButton.PerformButtonClick());
            // The copied item's tile is marked as on the clipboard.
            program.WaitFor(() => Tile("copied.txt").Descriptor.ClipIcon == App.ClipIconKind.inClip);
            Open(target);
            // Paste is pressed only after the button has turned enabled for the newly opened
            // folder.
            program.WaitFor(() => Window.pasteButton.Enabled);
            program.Ui(() => Window.pasteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "copied.txt" }));
            // Copying leaves the source file in place.
            Assert.True(File.Exists(Path.Combine(source, "copied.txt")));
            // The notice's undo deletes the copy, and a second paste copies again.
            PressNotice(App.UiStrings.Undo);
            program.WaitFor(() => program.ListedNames().Length == 0);
            // The clipboard still holds copied.txt after the undo, so the same paste copies it
            // again.
            program.Ui(() => Window.pasteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "copied.txt" }));

            Open(source, "copied.txt", "cut.txt");
            Select("cut.txt");
            program.Ui(() => Window.cutButton.PerformButtonClick());
            // copied.txt is expected in the target from the earlier paste.
            Open(target, "copied.txt");
            program.WaitFor(() => Window.pasteButton.Enabled);
            program.Ui(() => Window.pasteButton.PerformButtonClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "copied.txt", "cut.txt" }));
            // Cut followed by paste moved the file out of the source folder.
            Assert.False(File.Exists(Path.Combine(source, "cut.txt")));
        }

        [Fact]
        public void PasteOntoANameThatExistsAsksAndNoKeepsTheFileThere()
        {
            var source = Folder("Src", "a.txt", "b.txt");
            var target = Folder("Dst", "b.txt");
            // Gives the target's b.txt its own content, so a copy over it would show.
            File.WriteAllText(Path.Combine(target, "b.txt"), "own");
            Open(source, "a.txt", "b.txt");
            Select("a.txt", "b.txt");
            program.Ui(() => Window.copyButton.PerformButtonClick());
            Open(target, "b.txt");
            program.WaitFor(() => Window.pasteButton.Enabled);
            program.Ui(() => Window.pasteButton.PerformButtonClick());
            // The question, answered No.
            Until(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"));
            var question = Application.OpenForms.Cast<Form>().First(f => f.GetType().Name == "MessageBoxForm");
            question.Invoke(new Action(() => question.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick()));
            // a.txt is copied, while b.txt stays listed as the target's own file.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "a.txt", "b.txt" }));
            // Answering No left the target's b.txt with its own content.
            Assert.Equal("own", File.ReadAllText(Path.Combine(target, "b.txt")));
            // The undo takes back the copy of a.txt only.
            PressNotice(App.UiStrings.Undo, "a.txt");
            // Only the copy of a.txt is removed; the b.txt that was never copied stays.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "b.txt" }));
            Assert.Equal("own", File.ReadAllText(Path.Combine(target, "b.txt")));
        }
    
        [Fact]
        public void FilesCopiedByAnotherProgramArePastable()
        {
            var copied = Path.Combine(Folder("Clipboard", "outside.txt"), "outside.txt");
            program.Ui(() =>
            {
                // A FileDrop list as another program would put it on the clipboard, with a second
                // format, named by the string with key 1874, holding a four-byte integer: the drop
                // effect that the comment below refers to.
                var data = new DataObject(DataFormats.FileDrop, new[] { copied });
                data.SetData(App.StringLookup.GetString(1874), new MemoryStream(BitConverter.GetBytes(5)));
                // Passing true keeps the data on the clipboard after the program exits.
                Clipboard.SetDataObject(data, true);
                // Windows tells the clipboard viewers of the change; Mono does not.
                Call(Window, "WndProc", Message.Create(Window.Handle, 0x308, IntPtr.Zero, IntPtr.Zero));
            });
            // With this drop effect the program lists exactly the copied path, as copied and not
            // cut, and enables paste.
            program.WaitFor(() => Commns.ItemsC.ClipboardItems.SequenceEqual(new[] { copied }) && !Commns.ItemsC.ClipboardCut && Window.pasteButton.Enabled);
            // A file list without the drop effect offers nothing to paste, not the files before.
            program.Ui(() =>
            {
                // A plain FileDrop list, without the second format.
                Clipboard.SetDataObject(new DataObject(DataFormats.FileDrop, new[] { copied }), true);
                Call(Window, "WndProc", Message.Create(Window.Handle, 0x308, IntPtr.Zero, IntPtr.Zero));
            });
            // The earlier files are dropped from the clipboard list rather than kept.
            program.WaitFor(() => Commns.ItemsC.ClipboardItems.Count == 0 && !Window.pasteButton.Enabled);
        }
    
        [Fact]
        public void CompleteMovesItemsToTheArchive()
        {
            var folder = Folder("Complete", "done.txt", "todo.txt");
            // The Archive's folder path, read on the UI thread.
            var archive = program.Ui(() => Window.Archive.DefaultPath);
            Open(folder, "done.txt", "todo.txt");
            Select("done.txt");
            program.Ui(() => Window.completeButton.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "todo.txt" }));
            // Complete moved the file into the Archive folder.
            Assert.True(File.Exists(Path.Combine(archive, "done.txt")));

            // A name the Archive holds already is first given a free one.
            File.WriteAllText(Path.Combine(folder, "done.txt"), "again");
            // The new done.txt is written from outside and shows through the watcher.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "done.txt", "todo.txt" }));
            Select("done.txt");
            program.Ui(() => Window.completeButton.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "todo.txt" }));
            // The second done.txt gets the suffix " (2)" before its extension, and it holds the
            // new content.
            Assert.Equal("again", File.ReadAllText(Path.Combine(archive, "done (2).txt")));
        }
    
        [Fact]
        public void UndoInTheAppMenuTakesBackTheLastOperationOnce()
        {
            var folder = Folder("Undo", "archived.txt", "stays.txt");
            var archive = program.Ui(() => Window.Archive.DefaultPath);
            Open(folder, "archived.txt", "stays.txt");
            Select("archived.txt");
            program.Ui(() => Window.completeButton.PerformClick());
            // Waits for both the move and the undo text, so the menu is read only after the
            // operation has been recorded.
            program.WaitFor(() => File.Exists(Path.Combine(archive, "archived.txt")) && Handlers.UndoText == App.UiStrings.UndoArchive);

            // The menu's Opening handler is called directly so that it fills in the undo item from
            // the last operation.
            program.Ui(() => Call(Window, "UndoMenuOpening", Window.appMenuStrip, EventArgs.Empty));
            Assert.Equal(App.UiStrings.UndoArchive, program.Ui(() => Window.undoToolStripMenuItem.Text));
            program.Ui(() => Window.undoToolStripMenuItem.PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "archived.txt", "stays.txt" }));
            // The undo brought archived.txt back out of the Archive.
            Assert.False(File.Exists(Path.Combine(archive, "archived.txt")));

            program.Ui(() => Call(Window, "UndoMenuOpening", Window.appMenuStrip, EventArgs.Empty));
            // After one undo nothing is left to take back, so the item is disabled.
            Assert.False(program.Ui(() => Window.undoToolStripMenuItem.Enabled));
        }
    
        /// <summary>F2 on the focused item, the name typed into its box, and Enter.</summary>
        void Rename(string name)
        {
            program.Ui(() =>
            {
                // F2 goes to the window, which opens a rename box in the focused item's control.
                Press(Window, Keys.F2);
                // Single throws unless the tile holds exactly one TextBox.
                var box = Commns.ItemsC.Focused.RenderingControl.Controls.OfType<TextBox>().Single();
                box.Text = name;
                // Enter in the box commits the new name.
                Press(box, Keys.Enter);
            });
        }

        [Fact]
        public void F2RenamesInPlaceMovesTheDatabaseRowsAndUndoes()
        {
            var folder = Folder("Rename", "old.txt", "other.txt");
            var old = Path.Combine(folder, "old.txt");
            var renamed = Path.Combine(folder, "new.txt");
            // Seeds a files row for old.txt and a statistics row from the folder to old.txt, so
            // the rename can be seen to carry both to new.txt; the lambda returns 0 only because
            // Database takes a function with a result.
            Database(c => { c.files.AddObject(new files { path = old }); c.statistics.AddObject(new statistics { From = folder, To = "old.txt", OperationType = 1, LastEventTime = DateTime.Now, Frequency = 1 }); return 0; });
            Open(folder, "old.txt", "other.txt");
            Select("old.txt");

            // A name another item has is refused with a notice.
            Rename("other.txt");
            // The refusal's notice text is WrapHint of the clashing path.
            program.WaitFor(() => program.Messages().Any(m => m.Text == App.UiStrings.WrapHint(Path.Combine(folder, "other.txt"))));
            // old.txt still holds its own name as its content, which it would have lost had the
            // rename gone through.
            Assert.Equal("old.txt", File.ReadAllText(old));
            Rename("new.txt");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "new.txt", "other.txt" }));
            Assert.True(File.Exists(renamed));
            // The files row and the statistics row now both name new.txt.
            program.WaitFor(() => Database(c => c.files.Any(f => f.path == renamed) && c.statistics.Any(t => t.From == folder && t.To == "new.txt")));

            PressNotice(App.UiStrings.Undo);
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "old.txt", "other.txt" }));
            // The undo renames back, and the files row follows.
            program.WaitFor(() => Database(c => c.files.Any(f => f.path == old)));
        }
    
        /// <summary>Drags the files over the control to the point (in its client area) and drops them there, as another program's drag would.</summary>
        void Drop(Control control, System.Drawing.Point point, MouseButtons button, params string[] files)
        {
            program.Ui(() =>
            {
                // DragEventArgs takes screen coordinates, so the client point is converted first.
                var screen = control.PointToScreen(point);
                // Key state 0 means no modifier key is held; Copy and Move are allowed and the
                // current effect starts as None.
                var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, screen.X, screen.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                // The control's protected handlers are called in the order a real drag raises
                // them: enter, over, then drop.
                Call(control, "OnDragEnter", e);
                // The button that started the drag, which the drag keeps (Control.MouseButtons can't be pressed here).
                Commns.ItemsC.DragButton = button;
                Call(control, "OnDragOver", e);
                Call(control, "OnDragDrop", e);
            });
        }

        [Fact]
        public void FilesDroppedOnTheItemsMoveThereAndARightDropAsksMoveOrCopy()
        {
            var source = Folder("DragFrom", "moved.txt", "copied.txt");
            var target = Folder("DragTo");
            Open(target);
            // One pixel under the last rendered tile, counting each tile as ItemHeight plus
            // ItemSpacing; with no tiles rendered, as in this empty folder, the point is at y = 1.
            var below = program.Ui(() => new System.Drawing.Point(10, (Commns.ItemHeight + Commns.ItemSpacing) * Commns.ItemsC.Rendered.Count + 1));
            // A left-button drop from another folder moves the file.
            Drop(program.Ui(() => Window.mainContainer.Panel2), below, MouseButtons.Left, Path.Combine(source, "moved.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "moved.txt" }));
            Assert.False(File.Exists(Path.Combine(source, "moved.txt")));

            Drop(program.Ui(() => Window.mainContainer.Panel2), below, MouseButtons.Right, Path.Combine(source, "copied.txt"));
            // A right-button drop shows the drag menu instead of acting at once.
            program.WaitFor(() => Window.dragMenu.Visible);
            // Item 1 of the drag menu copies, so the source file stays.
            program.Ui(() => Window.dragMenu.Items[1].PerformClick());
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "copied.txt", "moved.txt" }));
            Assert.True(File.Exists(Path.Combine(source, "copied.txt")));

            // A shortcut moved there offers, in a notice, to move what it points to as well.
            var shortcut = Path.Combine(source, "report" + Constants.lnkExtension);
            // ln -s makes the shortcut a symbolic link to a file in a third folder; WaitForExit
            // makes sure that the link exists before the drop.
            System.Diagnostics.Process.Start("ln", "-s " + Path.Combine(Folder("DragLinked", "report.txt"), "report.txt") + " " + shortcut).WaitForExit();
            Drop(program.Ui(() => Window.mainContainer.Panel2), below, MouseButtons.Left, shortcut);
            // The notice's button text is Move with its suffix, and its text mentions Links.
            PressNotice(App.UiStrings.AppendSuffix(App.UiStrings.Move), App.UiStrings.Links);
            // Accepting the notice moves the linked report.txt into the target as well.
            program.WaitFor(() => File.Exists(Path.Combine(target, "report.txt")));
        }

        /// <summary>Drops the files on the sidebar node, as another program's drag would.</summary>
        void DropOnNode(Func<TreeNode> node, params string[] files)
        {
            // The node's point in the tree's client area is handed to Drop, so the drop goes
            // through the tree's own handlers.
            Drop(program.Ui(() => Window.tvFolders), program.Ui(() => NodePoint(node())), MouseButtons.Left, files);
        }

        [Fact]
        public void ItemsDroppedOnTheRecycleBinNodeAreDeletedAndOnAFolderNodeMoveThere()
        {
            var folder = Folder("DragToBin", "dropped.txt", "kept.txt");
            Open(folder, "dropped.txt", "kept.txt");
            // Dropping on the Recycle Bin node deletes the file into the Trash.
            DropOnNode(() => Window.recycleTreeNode, Path.Combine(folder, "dropped.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "kept.txt" }));
            Assert.True(File.Exists(Path.Combine(Trash, "files", "dropped.txt")));

            // The dropped files move, not the items selected in the view.
            var outside = Folder("DragFromOutside", "o.txt");
            // kept.txt is selected, so a drop that used the selection would move it; it stays
            // listed.
            Select("kept.txt");
            // The node of the open folder's own tab is the drop target.
            DropOnNode(() => Window.SelectedTab.TreeNode, Path.Combine(outside, "o.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "kept.txt", "o.txt" }));
            Assert.False(File.Exists(Path.Combine(outside, "o.txt")));

            // Text dragged from another program over a node is refused.
            program.Ui(() =>
            {
                var screen = Window.tvFolders.PointToScreen(NodePoint(Window.recycleTreeNode));
                // The data is offered only as Text.
                var e = new DragEventArgs(new DataObject(DataFormats.Text, "some text"), 0, screen.X, screen.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.Copy);
                Call(Window.tvFolders, "OnDragEnter", e);
                Call(Window.tvFolders, "OnDragOver", e);
                // DragLeave is raised as well, so the drag ends as a refused drag would.
                Call(Window.tvFolders, "OnDragLeave", EventArgs.Empty);
                // The handlers set no effect for plain text.
                Assert.Equal(DragDropEffects.None, e.Effect);
            });

            // The node of a tab whose folder another program deleted, before the program heard of it, takes no drop.
            var tab = program.Ui(() => Window.SelectedTab);
            var dragged = Path.Combine(Folder("DragPastGone", "g.txt"), "g.txt");
            Open(Path.GetDirectoryName(dragged), "g.txt");
            var refused = program.Ui(() =>
            {
                // The delete and the drag run in one UI call, so nothing queued for the UI thread
                // runs between them.
                Directory.Delete(folder, true);
                var screen = Window.tvFolders.PointToScreen(NodePoint(tab.TreeNode));
                var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { dragged }), 0, screen.X, screen.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
                Call(Window.tvFolders, "OnDragEnter", e);
                Call(Window.tvFolders, "OnDragOver", e);
                // The effect the tree chose over the node is returned for the check outside the UI
                // call.
                return e.Effect;
            });
            Assert.Equal(DragDropEffects.None, refused);
        }
    
        [Fact]
        public void ChangesMadeByOtherProgramsShowInTheOpenFolder()
        {
            var folder = Folder("Live");
            Open(folder);
            // Written by the test, not the program, so only the watcher can make it appear.
            File.WriteAllText(Path.Combine(folder, "made.txt"), "new");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "made.txt" }));
            // A rename within the folder shows up under the new name.
            Directory.Move(Path.Combine(folder, "made.txt"), Path.Combine(folder, "named.txt"));
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "named.txt" }));
            // A file renamed over it replaces it: its tile shows the new file.
            File.WriteAllText(Path.Combine(folder, "newer.txt"), "replaced");
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "named.txt", "newer.txt" }));
            // mv replaces named.txt in a single rename, so the listing keeps one name while the
            // tile has to pick up the new content.
            System.Diagnostics.Process.Start("mv", Path.Combine(folder, "newer.txt") + " " + Path.Combine(folder, "named.txt")).WaitForExit();
            // The ?. keeps the poll going while no tile named named.txt exists.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "named.txt" }) && "replaced".Equals(Tile("named.txt")?.Descriptor.Preview));
            // The status text counts what is left.
            File.WriteAllText(Path.Combine(folder, "extra.txt"), "");
            // With two items the status text uses the plural word.
            program.WaitFor(() => program.ListedNames().Length == 2 && Window.statusText.Text == "2 " + App.UiStrings.Items);
            File.Delete(Path.Combine(folder, "extra.txt"));
            // With one item left it uses the singular word.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "named.txt" }) && Window.statusText.Text == "1 " + App.UiStrings.Item);
            File.Delete(Path.Combine(folder, "named.txt"));
            program.WaitFor(() => program.ListedNames().Length == 0);

            var kept = Folder("LiveKept", "kept.txt");
            Open(kept, "kept.txt");
            var gone = Folder("LiveGone", "gone.txt");
            Open(gone, "gone.txt");
            // The open folder deleted: its tab goes back to the folder before it.
            Directory.Delete(gone, true);
            // The tab falls back to LiveKept, the folder opened before the deleted one.
            program.WaitFor(() => Window.CurrentCollection.Name == "LiveKept" && program.ListedNames().SequenceEqual(new[] { "kept.txt" }));

            // In a view of two folders, a file made under the name of an item of the other folder shows too.
            var one = Folder("LiveOne", "same.txt");
            var two = Folder("LiveTwo");
            // Opens a collection of the two folders one and two under the name LiveBoth in place
            // of the current view.
            program.Ui(() => Window.NewCurrentCollection(new MainWindow.CollectionDescriptor(new List<MainWindow.DirInfo> { new MainWindow.DirInfo(one, true), new MainWindow.DirInfo(two, true) }, one, "LiveBoth"), false));
            // Also waits for a watcher on two, since the next file is written there.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "same.txt" }) && Watchers.Any(w => w.Path == two));
            File.WriteAllText(Path.Combine(two, "same.txt"), "");
            // Both same.txt items are listed, one from each folder.
            program.WaitFor(() => program.ListedNames().SequenceEqual(new[] { "same.txt", "same.txt" }));
        }
    }
}
