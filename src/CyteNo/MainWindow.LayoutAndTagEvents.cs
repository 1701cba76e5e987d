/*
 * Sets up the main window's layout and runs a periodic check of stored timed tag events.
 * InitializeLayout sizes fonts and item counts, starts two background loads whose results continue
 * on the UI thread's scheduler, derives compact date and time formats, and then starts the check
 * timer. OnWindowShown picks or creates the first tab, waits for any pending desk refresh, shows
 * the desk collection and hooks clipboard monitoring. CheckTagEvents is called from the timer's
 * Elapsed handler, reads due events under locks, and passes tag removals and new reminders to the
 * UI thread through Invoke.
 */
using System;
using System.Management;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Data.Objects;
using System.Threading.Tasks;
using App;

namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
        private void OnWindowShown(Object sender, EventArgs e)
        {
            // With no tabs, IsNewTab is raised; otherwise the first tab is selected, so the desk
            // comparison below has a tab to test.
            if (Tabs.Count == 0)
            {
                IsNewTab = true;
            }
            else
            {
                this.SelectedTab = Tabs[0];
            }

            isBackInsideTab = true;

            isShown = true;
            if (refreshDesk)
            {
                // Polls every 20 ms, blocking this thread until refreshDesk is cleared elsewhere;
                // only then is Desk rebuilt from DefaultDesk.
                while (refreshDesk)
                    System.Threading.Thread.Sleep(20);

                Desk = DefaultDesk();
            }

            // If the selected tab is not already showing Desk, a new current collection is opened;
            // otherwise the same collection is reassigned and its view refreshed in place.
            if (this.SelectedTab == null || this.SelectedTab.CurrentHistory != Desk)
            {
                NewCurrentCollection(Desk, false, false, true);
            }
            else
            {
                this.CurrentCollection = Desk;
                RefreshCollectionView(true);
            }

            this.ClipboardContentChanged += ReadClipboard;
            // Joins the clipboard viewer chain and stores the handle returned by
            // SetClipboardViewer in nextClipboardViewer.
            nextClipboardViewer = SetClipboardViewer((int)this.Handle);

            tabsGroupingTimer.Start();
        }

        private void InitializeLayout()
        {
            // Small fonts use 90 percent of the system icon title size, clamped to 7 through 9
            // points; for example 9 pt gives 8.1, while 12 pt gives 10.8 and is clamped to 9.
            float iconTitleFontSize = System.Drawing.SystemFonts.IconTitleFont.Size * .9f;
            if (iconTitleFontSize < 7)
            {
                iconTitleFontSize = 7;
            }
            if (iconTitleFontSize > 9)
            {
                iconTitleFontSize = 9;
            }
            Commns.IconSmallFont = new System.Drawing.Font(System.Drawing.SystemFonts.DialogFont.FontFamily, iconTitleFontSize);
            Commns.DialogSmallFont = new System.Drawing.Font(System.Drawing.SystemFonts.DialogFont.FontFamily, iconTitleFontSize);
            Commns.DialogSmallFontUnderline = new System.Drawing.Font(System.Drawing.SystemFonts.DialogFont.FontFamily, iconTitleFontSize, FontStyle.Underline);
            Commns.TextMediumBrush = new SolidBrush(Commns.TextMedium);

            // Text rows per item are the item height minus 4 px divided by the font height and
            // floored; for example, an ItemHeight of 40 and a font height of 13 give floor(36 /
            // 13) = 2.
            Commns.VerticalItems = (int)Math.Floor((Commns.ItemHeight - 4) / (double)Commns.DialogSmallFont.Height);
            // Columns are the primary screen width less 20 px and the folder tree's minimum width,
            // divided by LinkWidth; MaxLinks is rows times columns.
            Commns.HorizontalItems = (int)Math.Floor((double)((Screen.PrimaryScreen.Bounds.Width - 20 - this.tvFolders.MinimumSize.Width) / Commns.LinkWidth));
            Commns.MaxLinks = Commns.VerticalItems * Commns.HorizontalItems;

            IconsCollection.LoadExtraIcons();

            folderDrop.Hide();
            notifyBox.Hide();

            RefreshDisks(false);

            // Captured on the UI thread so that OnTreeLoaded and OnToolStripLoaded run there and
            // can touch controls, while LoadTreeData and LoadToolStripData run in the background.
            var CurrentScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            Task.Factory.StartNew<Tuple<SystemImageToolButton[], HistoryTreeNode[]>>(LoadTreeData).ContinueWith(OnTreeLoaded, CurrentScheduler);

            // Drops the year and collapses the doubled separator it leaves, then trims a leading
            // or trailing separator; for example dd/MM/yyyy becomes dd/MM/ and then dd/MM, and
            // yyyy-MM-dd becomes -MM-dd and then MM-dd.
            RecentShortDateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
                .Replace("yyyy", "")
                .Replace(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator,
                    System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);

            if (RecentShortDateFormat.StartsWith(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, StringComparison.Ordinal))
                RecentShortDateFormat = RecentShortDateFormat.Substring(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator.Length);
            if (RecentShortDateFormat.EndsWith(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, StringComparison.Ordinal))
                RecentShortDateFormat = RecentShortDateFormat.Substring(0, RecentShortDateFormat.Length - System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator.Length);

            // Same trimming for seconds; for example HH:mm:ss becomes HH:mm:, the H-separator
            // replacement turns it into HHmm:, and the end trim leaves HHmm.
            RecentTimeFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern
                .Replace("ss", "")
                .Replace(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator,
                    System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);

            if (RecentTimeFormat.StartsWith(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, StringComparison.Ordinal))
                RecentTimeFormat = RecentTimeFormat.Substring(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator.Length);
            RecentTimeFormat = RecentTimeFormat.Replace("H" + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, "H");
            if (RecentTimeFormat.EndsWith(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, StringComparison.Ordinal))
                RecentTimeFormat = RecentTimeFormat.Substring(0, RecentTimeFormat.Length - System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator.Length);

            Task.Factory.StartNew<Tuple<ToolStripItem[], ToolStripItem[], List<MainWindow.ShellNew>, int>>(LoadToolStripData)
                .ContinueWith(OnToolStripLoaded, CurrentScheduler);


            // Started last, after both background loads have been scheduled.
            checkTagEventsTimer.Start();
        }

        private void OnCheckTagEventsElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CheckTagEvents();
        }

        internal void CheckTagEvents()
        {
            List<LogEntry> criticalTimes;

            try
            {
                lock (Commns.EOCLocker)
                {
                    using (var db = new EntityObjectContext(Commns.EntityConnectionString))
                    {
                        // Due events are those whose eventtime is before now, oldest first; the
                        // first ToList runs the database query, so CreateEventRecord maps the rows
                        // in memory.
                        criticalTimes = db.CriticalTimes.Where(c => c.eventtime < DateTime.Now).OrderBy(c => c.eventtime).ToList().Select(CreateEventRecord).ToList();
                    }
                }

                List<LogEntry> tagEvents, reminders, remindersOn;

                lock (Commns.TagsLocker)
                {
                    // Non-reminder events lose their tag, every reminder advances its item to the
                    // tag's next tag, and only reminders that are switched on are shown to the
                    // user.
                    tagEvents = criticalTimes.Where(c => !c.Reminderyn).ToList();
                    reminders = criticalTimes.Where(c => c.Reminderyn).ToList();
                    remindersOn = criticalTimes.Where(c => c.Reminderyn && c.IsReminderOn).ToList();
                }

                foreach (LogEntry tagEvent in reminders)
                {
                    ItemListView.FileItem currentFSLI;
                    lock (Commns.ItemsC.AllItemsLock)
                    {
                        // When a path has no loaded item, a new one is created and seeded with the
                        // event's tag so that the tag change below has something to act on.
                        currentFSLI = Commns.ItemsC.AllItems.FirstOrDefault(c => c.File.FullName == tagEvent.ItemPath);
                        if (currentFSLI == null)
                        {
                            currentFSLI = Commns.CreateFileItem(tagEvent.ItemPath);

                            currentFSLI.Tags.Add(tagEvent.Tagid);
                        }
                    }

                    // First and nexttagid.Value throw when the tag is unknown or has no next tag;
                    // the exception ends this pass in the general catch below.
                    currentFSLI.AddTag(Commns.Tags.First(c => c.Item1.id == tagEvent.Tagid).Item1.nexttagid.Value);
                }

                foreach (LogEntry tagEvent in tagEvents)
                {
                    ItemListView.FileItem currentFSLI;
                    lock (Commns.ItemsC.AllItemsLock)
                    {
                        currentFSLI = Commns.ItemsC.AllItems.FirstOrDefault(c => c.File.FullName == tagEvent.ItemPath);
                        if (currentFSLI == null)
                        {
                            currentFSLI = Commns.CreateFileItem(tagEvent.ItemPath);

                            currentFSLI.Tags.Add(tagEvent.Tagid);
                        }
                    }

                    // Invoke runs RemoveTag on the UI thread and blocks this thread until it
                    // returns.
                    this.Invoke(new Action<long>(currentFSLI.RemoveTag), tagEvent.Tagid);
                }

                // Only reminders whose Eventid is not already in Reminders are passed on, so
                // repeated timer ticks do not add the same rows again.
                var newReminders = remindersOn.Where(c => !Commns.ItemsC.Reminders.Any(d => d.Eventid == c.Eventid)).ToList();
                if (newReminders.Count > 0)
                {
                    this.Invoke(new Action<List<LogEntry>>(AddReminders), newReminders);
                }
            }
            catch (EntityException) { }
            catch (Exception ex)
            {
                // Entity errors are dropped silently by the catch above and retried on the next
                // tick; any other exception goes to ReportException.
                Commns.ReportException(ex, false);
            }
        }

        private void AddReminders(List<LogEntry> reminders)
        {
            // Runs on the UI thread through Invoke; it plays one beep per batch and adds one grid
            // row per reminder with the file name, time, tag title, event id and data id.
            Commns.ItemsC.Reminders.AddRange(reminders);
            System.Media.SystemSounds.Beep.Play();
            ItemListView.FileItem currentFSLI;
            lock (Commns.TagsLocker)
            {
                foreach (LogEntry tagEvent in reminders)
                {
                    this.remindersDataGridView.Rows.Add(
                        Path.GetFileName(tagEvent.ItemPath),
                        tagEvent.Time,
                        Commns.Tags.FirstOrDefault(c => c.Item1.id == tagEvent.Tagid).Item1.title, tagEvent.Eventid, tagEvent.Dataid);
                    lock (Commns.ItemsC.AllItemsLock)
                    {
                        currentFSLI = Commns.ItemsC.AllItems.FirstOrDefault(c => c.File.FullName == tagEvent.ItemPath);
                        if (currentFSLI != null)
                        {
                            // Only items that are already loaded are flagged; a path without a
                            // loaded item gets just the grid row.
                            currentFSLI.ReminderOn = true;
                        }
                    }
                }
            }

            // The reminder button is revealed the first time any reminder is added.
            if (!reminderToolStripButton.Visible)
            {
                reminderToolStripButton.Visible = true;
            }
        }
    }
}
