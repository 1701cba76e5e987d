/*
 * Handles the main window's New menu, template menu and keyboard shortcuts. A New entry either
 * launches the program registered for its extension on a background task (Shift held), or asks for
 * a name and folder through a NewFile dialog and passes the result to Handlers.CreateNewFile.
 * Template menu items carry a file path in their Tag and run through a temporary DirectoryItem's
 * handler. MainWindow_KeyDown routes key combinations to panels, navigation, collections, paste,
 * undo and delete. It reads shared state on Commns.ItemsC and usually returns as soon as a key is
 * consumed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using App;
namespace CyteNo
{
    public sealed partial class MainWindow : Form
    {
		/// <summary>
		/// Looks up the ShellNew entry whose Text equals the clicked item's text; if several share
		/// a text, the first wins. Shift alone launches the registered program, while any other
		/// modifier set, Shift+Ctrl included, shows the dialog. SelectAll(false) runs on both
		/// paths.
		/// </summary>
		private void ShellNewClick(object sender,EventArgs e)
		{
			ShellNew sn= ShellNewList.Find(delegate(ShellNew s){return s.Text==((ToolStripMenuItem)sender).Text;});
			int Index=ShellNewList.IndexOf(sn);
			if(Control.ModifierKeys==Keys.Shift)
			{
				CreateNewFile(Index);
			}
			else
			{
				string DefaultName;
				// The date suffix is the culture's short date with slashes turned into dashes,
				// because slashes cannot appear in a file name. A text that already ends with
				// today's suffix is kept as it is, so the date is not appended twice.
				if(((ToolStripMenuItem)sender).Text.EndsWith(DateTime.Today.ToShortDateString().Replace("/","-"),StringComparison.Ordinal))
				{
					DefaultName=((ToolStripMenuItem)sender).Text;
				}
				else
				{
					DefaultName=((ToolStripMenuItem)sender).Text+Localizer.GetString(197)+DateTime.Today.ToShortDateString().Replace("/","-");
				}
				// The dialog gets the default name, the entry's display text, its extension and
				// the small system icon for that extension.
				NewFile nf = new NewFile(DefaultName, ((ToolStripMenuItem)sender).Text, ShellNewList[Index].Extension, Commns.SystemImageListSmall.Icon(Commns.SystemImageListSmall.IconIndex(ShellNewList[Index].Extension, false)), true);
				if (nf.ShowDialog() == DialogResult.OK)
				{
					// An empty name creates nothing. Otherwise the path is destination folder +
					// name + extension; for example, name Notes with .txt gives folder\Notes.txt.
					if(nf.name.Length>0)
					{
						FileInfo fi=new FileInfo(Path.Combine(nf.DestinationPath, nf.name+ShellNewList[Index].Extension));
						// The full path is recorded as FileToBeFocused before CreateNewFile runs.
						// The third argument is false only when the extension matches localized
						// string 1523, ignoring case.
						Commns.ItemsC.FileToBeFocused=fi.FullName;
						Handlers.CreateNewFile(fi,Index,!string.Equals(sn.Extension,Localizer.GetString(1523),StringComparison.OrdinalIgnoreCase));
					}
				}
				// Disposed whether or not OK was chosen, because ShowDialog does not dispose a
				// modal form when it closes.
				nf.Dispose();
			}
			Handlers.SelectAll(false);
		}
		/// <summary>
		/// Right-click while the New dropdown belongs to MTNewDocument, or middle-click from any
		/// source, launches the program for the extension stored in the item's Tag, skipping the
		/// name dialog.
		/// </summary>
		private void ShellNewClickMiddle(object sender,MouseEventArgs e)
		{
			if(newDocumentSender==MTNewDocument&&(e!=null&&e.Button==MouseButtons.Right)||e.Button==MouseButtons.Middle)
			{
				CreateNewFile((string)((ToolStripItem)sender).Tag);
			}
		}
		private void OnNewFolderClick(object sender, EventArgs e)
		{
			CreateNewFolder();
		}
		/// <summary>
		/// The default name is the Folder label, localized string 197 and today's dashed date, with
		/// an empty extension. FileToBeFocused changes only when TryCreateDirectory succeeds, so a
		/// failed create leaves the previous value.
		/// </summary>
		private void CreateNewFolder()
		{
			NewFile nf=new NewFile(UiStrings.Folder+Localizer.GetString(197)+DateTime.Today.ToShortDateString().Replace("/","-"),UiStrings.Folder,"",Commns.SystemImageListSmall.Icon(IconsCollection.FolderIconIndex),true);
			if(nf.ShowDialog()==DialogResult.OK)
            {
				string CompletePath=Path.Combine(nf.DestinationPath, nf.name);
				if(Handlers.TryCreateDirectory(CompletePath))
				{
					Commns.ItemsC.FileToBeFocused=CompletePath;
				}
            }
			nf.Dispose();
			Handlers.SelectAll(false);
		}
		/// <summary>
		/// Tag holds the template's file path. Shift opens the template itself, and any other click
		/// runs the handler's default command. StartIconLoad follows either action.
		/// </summary>
		private void ShellTemplate_Click(object sender, EventArgs e)
		{
			ItemListView.DirectoryItem sh = new ItemListView.DirectoryItem(new FileInfo(((ToolStripMenuItem)sender).Tag.ToString()));
			if(Control.ModifierKeys==Keys.Shift)
			{
				sh.handler.OpenTemplate(sh);
			}
			else
			{
				sh.handler.ExecuteDefaultCommand(sh);
			}
			sh.StartIconLoad();
		}
		/// <summary>
		/// Right-click under MTNewDocument, or middle-click, opens the template itself, as a
		/// Shift+click does.
		/// </summary>
		private void ShellTemplate_ClickMiddle(object sender,MouseEventArgs e)
		{
			if(newDocumentSender==MTNewDocument&&e.Button==MouseButtons.Right||e.Button==MouseButtons.Middle)
			{
				ItemListView.DirectoryItem sh = new ItemListView.DirectoryItem(new FileInfo(((ToolStripMenuItem)sender).Tag.ToString()));
				sh.handler.OpenTemplate(sh);
				sh.StartIconLoad();
			}
		}
		private void CreateNewFile(int Index)
		{
			CreateNewFile(ShellNewList[Index].Extension);
		}
		/// <summary>
		/// The registry lookup and launch run on a thread-pool task, so the UI thread does not
		/// wait. The task is not awaited, and its errors are swallowed inside StartShellNewProgram.
		/// </summary>
		private void CreateNewFile(string Extension)
		{
			Task.Factory.StartNew(
				delegate()
				{
					StartShellNewProgram(Extension);
				}
				);
		}
		/// <summary>
		/// Reads the extension key's default value from HKEY_CLASSES_ROOT, then the default value
		/// of that value's ShellNew subkey; Path.Combine joins them with a backslash, which is also
		/// the registry separator. A missing key or value throws, and the empty catch discards it,
		/// so nothing launches.
		/// </summary>
		private void StartShellNewProgram(string Extension)
		{
			try
			{
				RegistryKey extensionKey=Registry.ClassesRoot.OpenSubKey(Extension);
				RegistryKey shellNewKey=Registry.ClassesRoot.OpenSubKey(Path.Combine(extensionKey.GetValue("").ToString(),"ShellNew"));
				String DefaultAppPath=shellNewKey.GetValue("").ToString();
				// A quoted command keeps the text between the first two quotes, so "app.exe" /new
				// gives app.exe. An unquoted command keeps the text before the first space, so
				// app.exe /new also gives app.exe.
				if(DefaultAppPath.StartsWith("\"",StringComparison.Ordinal))
				{
					DefaultAppPath=DefaultAppPath.Split('\"')[1];
				}
				else
				{
					DefaultAppPath = DefaultAppPath.Split(' ')[0];
				}
				Commns.OpenItem(DefaultAppPath);
			}
			catch
			{
			}
		}
		private void OnEditTemplatesClick(object sender, EventArgs e)
		{
			NewCurrentCollection(templatesCollection, false, false, false);
		}
		private void OnTemplatesDropDownOpening(object sender, CancelEventArgs e)
		{
			// The separator shows only when the dropdown holds four or more items.
			toolStripSeparator10.Visible=templatesToolStripMenuItem.DropDownItems.Count>3;
		}
		/// <summary>
		/// Reuses a Templates item already in AllItems with the chosen full path, searching under
		/// AllItemsLock. If none exists, the file is registered through AddFileAsTemplate. Tag 1
		/// goes to whichever item results, and a null result skips tagging.
		/// </summary>
		private void addTemplateButton_Click(object sender, EventArgs e)
		{
			OpenFileDialog fd=new OpenFileDialog();
			fd.Title=UiStrings.SelectTemplate;
			fd.ShowDialog();
			if(fd.SafeFileName.Length>0)
			{
				ItemListView.FileItem templateItem;
				lock(Commns.ItemsC.AllItemsLock)
				{
					templateItem=Commns.ItemsC.AllItems.Find(delegate(ItemListView.FileItem x){return x.File.FullName==fd.FileName&&x.Type==CollectionType.Templates;});
				}
				if(templateItem==null)
				{
					templateItem=Commns.AddFileAsTemplate(fd.FileName);
				}
				if(templateItem!=null)
				{
					templateItem.AddTag(1L);
				}
				templateItem=null;
			}
		}
		/// <summary>
		/// Does nothing until Commns.ItemsC exists. Alt combinations are checked first, and a
		/// consumed one is marked handled and suppressed. Alt+V, Alt+M and Alt+E act in the item
		/// pane but then reach the final else, which clears altKeyHandled, so they stay
		/// unsuppressed and continue into the checks below.
		/// </summary>
		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if(Commns.ItemsC==null)
			{
				return;
			}
			commandsToolbar.Tooltip.Hide(commandsToolbar);
			if(e.Alt)
			{
				bool altKeyHandled=true;
				if(mainContainer.Panel2.ContainsFocus)
				{
					// These three need focus inside the item pane and at least one active item;
					// the paste dropdown also needs clipboard items.
					if(Commns.ItemsC.ActiveItems.Count>0)
					{
						if(e.KeyCode==Keys.V)
						{
							if(pasteButton.Visible)
							{
								if(Commns.ItemsC.ClipboardItems.Count>0)
								{
									Handlers.SelectFocusedIfEmpty();
									pasteButton.ShowDropDown();
								}
							}
						}
						if(e.KeyCode==Keys.M)
						{
							if(emailButton.Visible)
							{
								Handlers.SelectFocusedIfEmpty();
								emailButton.ShowDropDown();
							}
						}
						if(e.KeyCode==Keys.E)
						{
							if(editAsNewItemButton.Visible)
							{
								Commns.ItemsC.Focused.handler.ExecuteDefaultCommand(Commns.ItemsC.Focused);
							}
						}
					}
				}
				if(e.KeyCode==Keys.I)
				{
					itemsToolStripButton.ShowDropDown();
				}
				else if(e.KeyCode==Keys.A)
				{
					AppButton.ShowDropDown();
				}
				else if(e.KeyCode==Keys.F4)
				{
					Close();
				}
				else if(e.KeyCode==Keys.F)
				{
					// Alt+F toggles the filter panel. Showing it first hides the reminders panel,
					// so only one of them is open, then gives the file type list focus with
					// keyboard navigation on.
					if(FilterPanel.Visible)
					{
						FilterPanel.Hide();
					}
					else
					{
						if(RemindersPanel.Visible)
						{
							RemindersPanel.Hide();
						}
						FilterPanel.BringToFront();
						FilterPanel.Show();
						fileTypesListBox.Focus();
						fileTypesListBox.KeyboardNavigation=true;
					}
				}
				else if(e.KeyCode==Keys.R)
				{
					ToggleRemindersPanel();
					if(RemindersPanel.Visible)
					{
						RemindersPanel.Focus();
					}
				}
				else if(e.KeyCode==Keys.N&&notifyBox.Visible)
				{
					// Alt+N, while the notification box is visible, moves focus back and forth
					// between the box and the first rendered item.
					if(notifyBox.ContainsFocus&&Commns.ItemsC.ActiveItems.Count>0)
					{
						Commns.ItemsC.Rendered[0].Focus();
					}
					else
					{
						notifyBox.Focus();
					}
				}
				else
				{
					altKeyHandled=false;
				}
				if(altKeyHandled)
				{
					e.Handled=true;
					e.SuppressKeyPress=true;
					return;
				}
			}
			// Only the first matching branch below runs. Most navigation keys do nothing while
			// Renamed is set.
			if(e.KeyCode==Keys.F2 && Commns.ItemsC.Focused!=null)
			{
				Commns.InitializeRename(Commns.ItemsC.Focused);
			}
			else if(e.KeyCode==Keys.F1)
			{
				ShowHelp();
			}
			else if(e.KeyCode==Keys.BrowserRefresh||e.KeyCode==Keys.F5)
			{
				if(Commns.ItemsC.Renamed==null)
				{
					OnRefreshClick(this,null);
					return;
				}
			}
			else if(e.KeyCode == Keys.Left && Control.ModifierKeys ==Keys.Alt || e.KeyCode==Keys.BrowserBack)
			{
				// Alt+Left or the browser Back key goes back with false. Shift+Alt+Left fails the
				// exact-Alt test here and reaches the next branch, which passes true.
				if(Commns.ItemsC.Renamed==null)
				{
					if(tsBack.Enabled)
					{
						NavigateBack(false);
						return;
					}
				}
			}
			else if(e.KeyCode == Keys.Left && ((e.Alt&&e.Shift)||e.KeyCode==Keys.BrowserBack))
			{
				if(Commns.ItemsC.Renamed==null)
				{
					if(tsBack.Enabled)
					{
						NavigateBack(true);
						return;
					}
				}
			}
			else if(e.KeyCode==Keys.Back&&!locationBarToolStrip.Focused&&Commns.ItemsC.Renamed==null)
			{
				if(tsBack.Enabled)
					NavigateBack(false);
			}
			else if(e.KeyCode == Keys.Right && Control.ModifierKeys==Keys.Alt)
			{
				if(Commns.ItemsC.Renamed==null)
				{
					if(tsForward.Enabled)
					{
						NavigateForward(false);
						return;
					}
				}
			}
			else if(e.KeyCode == Keys.Right)
			{
				// Shift+Alt+Right passes true to NavigateForward, while plain Alt+Right above
				// passes false.
				if(Control.ModifierKeys == (Keys.Shift|Keys.Alt)&&Commns.ItemsC.Renamed==null)
				{
					if(tsForward.Enabled)
					{
						NavigateForward(true);
						return;
					}
				}
			}
			else if(e.KeyCode== Keys.BrowserHome&&Commns.ItemsC.Renamed==null)
			{
				NewCurrentCollection(Desk, false, false, false);
			}
			else if(e.KeyCode==Keys.D&&Control.ModifierKeys==Keys.Alt || ((e.KeyCode==Keys.L||e.KeyCode==Keys.F||e.KeyCode==Keys.E||e.KeyCode==Keys.K)&&Control.ModifierKeys==Keys.Control))
			{
				// Alt+D and Ctrl+L, F, E or K all focus the location bar and select its text.
				if(Commns.ItemsC.Renamed==null)
				{
					locationBarToolStrip.Focus();
					locationBarToolStrip.SelectAll();
					return;
				}
			}
			else if(e.KeyCode==Keys.F6||(e.KeyCode==Keys.Tab && !e.Control))
			{
				// F6 and Tab without Ctrl are marked handled here, and focus is cycled by hand.
				// Forward order in the filter panel is list, types button, hidden-files box, close
				// button, then the list again. Elsewhere it runs item pane, folder tree, launch
				// bar, first rendered item, or the tree if no item is visible. Shift walks the
				// same rings backwards.
				e.Handled=true;
				e.SuppressKeyPress=true;
				if(!e.Shift)
				{
					if(FilterPanel.ContainsFocus)
					{
						if(fileTypesListBox.Focused)
						{
							fileTypesButton.Focus();
						}
						else if(fileTypesButton.Focused)
						{
							showHiddenFilesCheckBox.Focus();
						}
						else if(showHiddenFilesCheckBox.Focused)
						{
							filterPanelCloseButton.Focus();
						}
						else
						{
							fileTypesListBox.KeyboardNavigation=true;
							fileTypesListBox.Focus();
						}
					}
					else if(mainContainer.Panel2.ContainsFocus)
					{
						// Entering the tree by keyboard records the selected node as the starting
						// point and sets the keyboard-navigation flag.
						tvFoldersKeyboardNavigation=true;
						tvFolderKeyboardStartNode=tvFolders.SelectedNode;
						tvFolders.Focus();
					}
					else if(tvFolders.Focused)
					{
						launchBar.Focus();
						if(launchBar.Items.Count>0)
						{
							launchBar.Items[0].Select();
						}
					}
					else if(Commns.ItemsC.Rendered[0].Visible)
					{
						Commns.ItemsC.Rendered[0].Focus();
					}
					else
					{
						tvFolders.Focus();
					}
				}
				else
				{
					if(FilterPanel.ContainsFocus)
					{
						if(showHiddenFilesCheckBox.Focused)
						{
							fileTypesButton.Focus();
						}
						else if(fileTypesButton.Focused)
						{
							fileTypesListBox.KeyboardNavigation=true;
							fileTypesListBox.Focus();
						}
						else if(fileTypesListBox.Focused)
						{
							filterPanelCloseButton.Focus();
						}
						else
						{
							showHiddenFilesCheckBox.Focus();
						}
					}
					else if(mainContainer.Panel2.ContainsFocus)
					{
						launchBar.Focus();
						if(launchBar.Items.Count>0)
						{
							launchBar.Items[0].Select();
						}
					}
					else if(tvFolders.Focused)
					{
						if(Commns.ItemsC.Rendered[0].Visible)
						{
							Commns.ItemsC.Rendered[0].Focus();
						}
						else
						{
							tvFolders.Focus();
						}
					}
					else
					{
						tvFoldersKeyboardNavigation=true;
						tvFolderKeyboardStartNode=tvFolders.SelectedNode;
						tvFolders.Focus();
					}
				}
			}
			else if(e.KeyCode==Keys.Down)
			{
				if(locationBarToolStrip.Focused)
				{
					// Down from the location bar moves into the list at the first active item, but
					// only when the first rendered item is visible.
					if(Commns.ItemsC.Rendered[0].Visible)
					{
						Commns.ItemsC.KeyboardNavigation=true;
						Handlers.EnsureFocusedVisible(Commns.ItemsC.ActiveItems[0]);
						Commns.ItemsC.Rendered[0].Focus();
						return;
					}
				}
			}
			else if(e.KeyCode == Keys.Escape)
			{
				// Escape, outside the location bar and not during a rename, resets the type filter
				// to index 0, clears the system clipboard, restores the location bar and deselects
				// all. When the notification box has focus, it only hides the box and the filter
				// panel.
				if(!locationBarToolStrip.Focused&&Commns.ItemsC.Renamed==null)
				{
					if(!notifyBox.ContainsFocus)
					{
						fileTypesListBox.SelectedIndex=0;
						Clipboard.Clear();
						RestoreLocationBar();
						Handlers.SelectAll(false);
					}
					notifyBox.Hide();
					FilterPanel.Hide();
					return;
				}
			}
			else if(e.KeyCode==Keys.N&&Control.ModifierKeys==Keys.Control)
			{
				MTNewDocument.ShowDropDown();
				return;
			}
			else if(e.KeyCode==Keys.N)
			{
				if(Control.ModifierKeys==(Keys.Shift|Keys.Control))
				{
					// Ctrl+Shift+N creates a folder only when the current collection has entries.
					if(CurrentCollection.Collection.Count>0)
					{
						CreateNewFolder();
						return;
					}
				}
			}
			else if(e.KeyCode==Keys.B && Control.ModifierKeys==Keys.Control)
			{
				NewCurrentCollection(bookmarksCollection, false, false, false);
			}
			else if(e.KeyCode==Keys.D && e.Control)
			{
				// Ctrl+Shift+D opens Desk with the last flag true; Ctrl+D without Shift does
				// nothing here.
				if(e.Shift)
				{
					NewCurrentCollection(Desk, false, false, true);
					return;
				}
			}
			else if(e.KeyCode==Keys.A)
			{
				if(e.Control)
				{
					if(e.Shift)
					{
						NewCurrentCollection(Archive, false, false, true);
						return;
					}
				}
			}
			else if(e.KeyCode==Keys.F)
			{
				if(e.Control&&e.Shift)
				{
					// Ctrl+Shift+F and Ctrl+Shift+R both open Desk, only when the RecordStatistics
					// setting is on.
					if(CyteNo.Properties.Settings.Default.RecordStatistics)
					{
						NewCurrentCollection(Desk, false, false, false);
						return;
					}
				}
			}
			else if(e.KeyCode==Keys.R&&e.Control&&e.Shift&&CyteNo.Properties.Settings.Default.RecordStatistics)
			{
				NewCurrentCollection(Desk, false, false, false);
				return;
			}
			else if(e.KeyCode==Keys.Z)
			{
				// Ctrl+Z undoes only when an UndoDelegate is registered.
				if(Control.ModifierKeys==Keys.Control&&Handlers.UndoDelegate!=null)
				{
					PerformUndo();
					return;
				}
			}
			else if(e.Control && e.KeyCode==Keys.V)
			{
				if(locationBarToolStrip.Focused)
				{
					// Ctrl+V in the location bar replaces its whole text with the clipboard text
					// and puts the caret at the end; Count<char>() is the text length.
					IDataObject iData=Clipboard.GetDataObject();
					if(iData.GetDataPresent(DataFormats.Text))
					{
						locationBarToolStrip.Text=Clipboard.GetData(DataFormats.Text).ToString();
						locationBarToolStrip.SelectionStart=(locationBarToolStrip.Text.Count<char>());
					}
				}
				else
				{
					// Outside the location bar, paste is refused in the Recycle collection, when
					// there are no clipboard items, or during a rename.
					if(CurrentCollection.Type!=CollectionType.Recycle)
					{
						if(Commns.ItemsC.ClipboardItems.Count>0 && Commns.ItemsC.Renamed==null)
						{
							if(e.Shift)
							{
								if(Commns.ItemsC.Focused!=null)
								{
									// Ctrl+Shift+V passes true only when the focused item is a
									// FolderItem. Otherwise it falls through to the normal
									// paste, which runs only if the current collection has
									// entries.
									if(Commns.ItemsC.Focused is ItemListView.FolderItem)
									{
										Handlers.Paste(true,string.Empty);
										return;
									}
								}
							}
							if(CurrentCollection.Collection.Count>0)
							{
								Handlers.Paste(false,string.Empty);
							}
						}
					}
				}
			}
			else if(e.Control && e.KeyCode==Keys.Delete)
			{
				// Ctrl+Delete maps each entry of the current collection through GetDirectoryPath
				// and passes all of them to DeletePathsAsync, with Shift as the second argument.
				string[] Paths = CurrentCollection.Collection.Select<DirInfo,string>(GetDirectoryPath).ToArray<string>();
				Handlers.DeletePathsAsync(Paths, e.Shift,false,false);
				e.SuppressKeyPress = true;
				return;
			}
			else if(e.Control)
			{
				// The brace-less ifs chain three conditions: focus in the item pane, at least one
				// active item, then the O, P or R key. Ctrl+O shows the open dropdown, or opens
				// the original folder when only that button is visible.
				if(mainContainer.Panel2.ContainsFocus)
				if(Commns.ItemsC.ActiveItems.Count>0)
				if(e.KeyCode==Keys.O)
				{
					if(openButton.Visible)
					{
						Handlers.SelectFocusedIfEmpty();
						openButton.ShowDropDown();
					}
					else if(openOriginalLocation.Visible)
					{
						Handlers.OpenOriginalFolder();
					}
				}
				else if(e.KeyCode==Keys.P && propertiesButton.Visible)
				{
					Handlers.SelectFocusedIfEmpty();
					propertiesButton.ShowDropDown();
				}
				else if(e.KeyCode==Keys.R)
				{
					// Ctrl+R restores the selection in the background only while the restore
					// button is visible.
					if(restoreButton.Visible)
					{
						Handlers.SelectFocusedIfEmpty();
						Handlers.RestoreSelectedInBackground();
					}
				}
			}
		}
    }
}
