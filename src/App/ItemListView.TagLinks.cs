/*
 * Keeps the database links between file items and tags in step with user actions, through small
 * helper objects whose public fields must be filled in before their methods run. Every database
 * step opens its own EntityObjectContext inside a lock on Commns.EOCLocker, so these writes run
 * one at a time within the process. New rows get the current highest id plus one, or 0 for an
 * empty table. Adding a link can also create a timed event row and post a notification to the main
 * window. Removing a link deletes that event row first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.Objects.DataClasses;
using System.Windows;
using Microsoft.WindowsAPICodePack.Taskbar;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Data.Objects;
using EPocalipse.IFilter;
using CyteNo;
using System.Data;

namespace App
{
    internal sealed partial class ItemListView
    {
        internal abstract partial class FileItem
        {
            /// <summary>
            /// Compares the parent folder of File.FullName with dirInfo.Directory, ignoring case,
            /// so C:\Docs\a.txt matches a Directory of c:\docs but not one written with a trailing
            /// backslash.
            /// </summary>
            private bool IsInDirectory(CyteNo.MainWindow.DirInfo dirInfo) { return string.Equals(System.IO.Path.GetDirectoryName(File.FullName), dirInfo.Directory, StringComparison.OrdinalIgnoreCase); }
            /// <summary>
            /// Records an access on every link row for this file: it sets LastAccess to now and
            /// adds one to Frequency, then saves once. Any exception is swallowed, so a failed
            /// update leaves the counts as they were.
            /// </summary>
            private void UpdateAccessStats()
            {
                try
                {
                    lock (CyteNo.Commns.EOCLocker)
                    {
                        using (var e = new CyteNo.EntityObjectContext(CyteNo.Commns.EntityConnectionString))
                        {
                            // Path equality here is evaluated by the database query, so whether
                            // case matters depends on the store, not on .NET string rules.
                            var rows = e.data.Where(w => w.files.path.Equals(File.FullName));
                            if (rows.Any())
                            {
                                foreach (var row in rows)
                                {
                                    row.LastAccess = DateTime.Now;
                                    row.Frequency += 1;
                                }
                                e.SaveChanges();
                            }
                            else
                            {
                                // With no link rows, the Tags property is assigned its own value,
                                // which runs its setter again.
                                Tags = Tags;
                            }
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Builds an unsaved link row for one tag and SourceFile. Context and SourceFile must
            /// be set first; the caller adds and saves the result.
            /// </summary>
            private sealed class EntryCreator
            {
                public CyteNo.EntityObjectContext Context;
                public ItemListView.FileItem SourceFile;
                public EntryCreator()
                {
                }

                public CyteNo.data CreateEntry(long tagId)
                {
                    CyteNo.data entry = new CyteNo.data();
                    if (Context.data.Any())
                    {
                        // Ids are the current highest plus one: ids 0, 1 and 5 give 6. This is
                        // only consistent while the table cannot change between this read and the
                        // save.
                        entry.id = Context.data.Max(w => w.id)+1;
                    }
                    else
                    {
                        entry.id = 0; 
                    }
                    entry.tagid = tagId;
                    // Reuses the file row with the exact same path; otherwise a new one is made
                    // with its own highest-plus-one id and reaches the context only through
                    // entry.files.
                    var file = Context.files.FirstOrDefault(w => w.path == SourceFile.File.FullName);
                    if (file == null)
                    {
                        file = new CyteNo.files();
                        if (Context.files.Any())
                        {
                            file.id = Context.files.Max(w => w.id)+1;
                        }
                        else
                        {
                            file.id = 0;
                        }
                        file.path = SourceFile.File.FullName;
                    }
                    entry.files = file;
                    return entry;
                }
            }

            /// <summary>
            /// Holds a file so a log entry can be matched against its full path.
            /// </summary>
            private sealed class EntryHolder
            {
                public System.IO.FileSystemInfo File;
                public EntryHolder()
                {
                }

                /// <summary>
                /// Ordinal and case-sensitive, unlike TagRemover.MatchesTagAndPath, which ignores
                /// case.
                /// </summary>
                public bool MatchesItemPath(LogEntry entry) { return string.Equals(entry.ItemPath, File.FullName); }
            }

            /// <summary>
            /// Links Source to the tag whose id is tagid and, for tags with timed behaviour,
            /// schedules the event. tag and tagid must describe the same tag.
            /// </summary>
            private sealed class TagNotifier
            {
                public CyteNo.TagRecord tag;
                public ItemListView.FileItem Source;
                public long tagid;
                public TagNotifier()
                {
                }

                /// <summary>
                /// Both predicates test only the tag id of the tuple; the int item is ignored.
                /// </summary>
                public bool IsTagIdMatch(Tuple<CyteNo.TagRecord, int> entry) { return entry.Item1.id == tagid; }
                public bool IsTagIdMatchSecond(Tuple<CyteNo.TagRecord, int> entry) { return entry.Item1.id == tagid; }
                /// <summary>
                /// Does nothing when the link already exists, so repeated calls for the same file
                /// and tag add one row at most.
                /// </summary>
                public void AddTaggedFile()
                {
                    try
                    {
                        lock (CyteNo.Commns.EOCLocker)
                        {
                            using (var e = new CyteNo.EntityObjectContext(CyteNo.Commns.EntityConnectionString))
                            {
                                if ((!e.data.Any((data1) => (data1.files.path == Source.File.FullName) && (data1.tagid == tagid))))
                                {
                                    var link = new CyteNo.data();
                                    // Same lookup-or-create rule for the file row as in
                                    // EntryCreator.CreateEntry.
                                    var file = e.files.FirstOrDefault(w => w.path == Source.File.FullName);
                                    if (file == null)
                                    {
                                        file = new CyteNo.files();
                                        if (e.files.Any())
                                        {
                                            file.id = e.files.Max(w => w.id) + 1;
                                        }
                                        else
                                        {
                                            file.id = 0; 
                                        }
                                        file.path = Source.File.FullName;
                                    }
                                    link.files = file;
                                    // The file's own last access time is used unless it lies in
                                    // the future, in which case now is stored instead.
                                    if (Source.File.LastAccessTime < DateTime.Now)
                                    {
                                        link.LastAccess = Source.File.LastAccessTime;
                                    }
                                    else
                                    {
                                        link.LastAccess = DateTime.Now;
                                    }
                                    // A new link starts at Frequency 0; UpdateAccessStats raises
                                    // it later.
                                    link.Frequency = 0;
                                    if (e.data.Any())
                                    {
                                        link.id = e.data.Max(w => w.id) + 1;
                                    }
                                    else
                                    {
                                        link.id = 0; 
                                    }
                                    // First throws when no tag has this id; the catch below
                                    // reports it and nothing is saved.
                                    link.tags = e.tags.First(w => w.id == tagid);
                                    e.data.AddObject(link);
                                    // The link is saved before the event row so that the event row
                                    // can refer to a stored link.
                                    e.SaveChanges();
                                    CyteNo.CriticalTimes criticalTime = null;
                                    // An event row is made when the tag has a reminder, a snooze,
                                    // or a next tag id above zero with autotagonevent set. A tag
                                    // with none of these stops here.
                                    if (((tag.reminder == true) || (tag.snooze == true)) || ((tag.nexttagid != null) && (tag.nexttagid > 0) && ((tag.autotagonevent != null) && (tag.autotagonevent == true))))
                                    {
                                        criticalTime = new CyteNo.CriticalTimes();
                                        criticalTime.DataItem = link;
                                        if (e.CriticalTimes.Any())
                                        {
                                            criticalTime.id = e.CriticalTimes.Max(w => w.id) + 1;
                                        }
                                        else
                                        {
                                            criticalTime.id = 0;
                                        }
                                        // eventtime comes from NearestTime for the tag; the
                                        // notification text below reads eventtime.Value, so a null
                                        // result throws there, after both rows are already saved,
                                        // and the error is reported instead of the notification
                                        // and the CheckTagEvents call.
                                        criticalTime.eventtime = Commns.NearestTime(tag);
                                        e.CriticalTimes.AddObject(criticalTime);
                                        e.SaveChanges();
                                        // Stored in Handlers.ChangesCriticalTimes for the Change
                                        // button handler set below, which receives no arguments.
                                        Handlers.ChangesCriticalTimes = criticalTime;
                                        var notice = new NotificationItem();
                                        var actions = new List<string>();
                                        // The text names each action that will fire, one per line,
                                        // followed by the date and time of the event.
                                        if (tag.snooze == true)
                                        {
                                            actions.Add(UiStrings.TagRemoval);
                                        }
                                        if (tag.reminder == true)
                                        {
                                            actions.Add(UiStrings.Reminder);
                                        }
                                        if (((tag.nexttagid != null) && (tag.nexttagid > 0) && ((tag.autotagonevent != null) && (tag.autotagonevent == true))))
                                        {
                                            actions.Add(UiStrings.AutomaticNextTag);
                                        }
                                        notice.Text = string.Join(Environment.NewLine, actions) + UiStrings.Comma + UiStrings.WillBeTriggered + UiStrings.Comma + criticalTime.eventtime.Value.ToShortDateString() + UiStrings.Comma + criticalTime.eventtime.Value.ToShortTimeString();
                                        notice.ButtonText = UiStrings.Change;
                                        notice.Icon = System.Drawing.SystemIcons.Information;
                                        notice.ButtonDelegate = new Action(CyteNo.Handlers.ChangeCriticalTime);
                                        notice.Type = 19;
                                        // Handed to the window's thread without waiting: this
                                        // thread holds EOCLocker, which that thread may be
                                        // waiting for (a tag view being read).
                                        Commns.MW.notifyBox.BeginInvoke(new Action<NotificationItem>(Commns.MW.notifyBox.AddMessage), notice);
                                        // Runs CheckTagEvents on a worker task, so it starts
                                        // without waiting for this method or its lock to finish.
                                        Task.Factory.StartNew(() => { Commns.MW.CheckTagEvents(); });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { Commns.ReportException(ex); }
                }
            }

            /// <summary>
            /// Deletes the link between Source and the tag with id tagid, together with its timed
            /// event row.
            /// </summary>
            private sealed class TagRemover
            {
                public ItemListView.FileItem Source;
                public long tagid;
                public TagRemover()
                {
                }

                public bool MatchesTagId(Tuple<CyteNo.TagRecord, int> entry) { return entry.Item1.id == tagid; }
                /// <summary>
                /// Matches a log entry only when both its tag id and its path agree; the path is
                /// compared ignoring case.
                /// </summary>
                public bool MatchesTagAndPath(LogEntry entry)
                {
                    if ((entry.Tagid == tagid))
                    {
                        return string.Equals(entry.ItemPath, Source.File.FullName, StringComparison.OrdinalIgnoreCase);
                    }
                    return false;
                }
                /// <summary>
                /// Any failure, including a missing link, is swallowed, so the caller gets no sign
                /// that nothing was deleted.
                /// </summary>
                public void RemoveTaggedFile()
                {
                    try
                    {
                        lock (CyteNo.Commns.EOCLocker)
                        {
                            using (var e = new CyteNo.EntityObjectContext(CyteNo.Commns.EntityConnectionString))
                            {
                                // First throws when no link exists, which ends the method through
                                // the empty catch.
                                var link = e.data.Where(w => (w.tagid == tagid) && (w.files.path == Source.File.FullName)).First();
                                // Only the first event row of the link is removed.
                                var criticalTime = link.CriticalTimesEntries.FirstOrDefault();
                                if (criticalTime != null)
                                {
                                    // The event row refers to the link, so it is deleted and saved
                                    // before the link itself.
                                    e.CriticalTimes.DeleteObject(criticalTime);
                                    e.SaveChanges();
                                }
                                e.data.DeleteObject(link);
                                e.SaveChanges();
                            }
                        }
                    }
                    catch { }
                }
            }
        }
        public partial class DirectoryItem : ItemListView.FileItem
        {
        }
    }
}
