/*
 * Edits the folder list of one collection in a grid where each row holds a folder path, a
 * show-subfolders flag and a default flag, plus, for the desk collection only, a combo naming its
 * default archive folder. The constructor adds that combo column before LoadData fills the rows,
 * so later code uses the column count (4 or 3) to tell whether archive cells exist. Clicks and F2,
 * Enter or Space on a cell go through Checkbox, which flips the flags. OK rebuilds the DirInfo
 * list from the rows and writes it and the default path back into the descriptor passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using CyteNo.UserControls;
using App;

namespace CyteNo {
	public sealed class SelectFolders : BasicDialog {
		private MainWindow.CollectionDescriptor StartCollection;
		private System.ComponentModel.IContainer components;
		private FlowLayoutPanel flp1;
		private DataGridView dataGridView1;
		private DataGridViewTextBoxColumn Folder;
		private DataGridViewCheckBoxColumn ShowSubfolders;
		private DataGridViewCheckBoxColumn Default;
		private Button addButton;
		private Button removeButton;
		private Button changeButton;
		private Button tagsButton;
		private Button excludedTagsButton;
		private FolderBrowserDialog folderBrowserDialog;

		public SelectFolders(MainWindow.CollectionDescriptor cd) {
			InitializeComponent();

			StartCollection = cd;

			// The combo items list the archive folders' names in Archive.Collection order, and OK
			// relies on that shared order to map a chosen name back to its directory.
			if (cd == Commns.MW.Desk) {
				DataGridViewComboBoxColumn dgvcbc = new DataGridViewComboBoxColumn();
				dgvcbc.Items.AddRange(Commns.MW.Archive.Collection.Select(x => Path.GetFileName(x.Directory)).ToArray());
				dgvcbc.HeaderText = UiStrings.DefaultArchive;
				dataGridView1.Columns.Add(dgvcbc);
			}

			LoadData(cd);
		}

		private void dataGridView1_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.F2 || e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) {
				if (dataGridView1.SelectedCells.Count > 0) {
					Checkbox(dataGridView1.SelectedCells[0].RowIndex, dataGridView1.SelectedCells[0].ColumnIndex);
				}
			}
		}

		/// <summary>
		/// Columns 1 and 2 are read-only, so this is the only path that changes them. Column 1
		/// simply flips. Column 2 only turns on: clicking a checked default does nothing, while
		/// clicking an unchecked one clears the first checked row and checks this one, so the
		/// default can move but is never cleared here. Columns 0 and 3 are ignored.
		/// </summary>
		private void Checkbox(int RowIndex, int ColumnIndex) {
			if (ColumnIndex == 1) {
				dataGridView1.Rows[RowIndex].Cells[ColumnIndex].Value = !(bool)((DataGridViewCheckBoxCell)dataGridView1.Rows[RowIndex].Cells[ColumnIndex]).Value;
			} else if (ColumnIndex == 2) {
				if (!(bool)dataGridView1.Rows[RowIndex].Cells[ColumnIndex].Value) {
					var item = dataGridView1.Rows.Cast<DataGridViewRow>().FirstOrDefault(x => (bool)x.Cells[2].Value);
					if (item != null) {
						item.Cells[2].Value = false;

					}
					dataGridView1.Rows[RowIndex].Cells[ColumnIndex].Value = true;
				}
			}
		}

		private void LoadData(MainWindow.CollectionDescriptor ced) {
			dataGridView1.Rows.Clear();

			foreach (var di in ced.Collection) {
				DataGridViewRow dgvr = new DataGridViewRow();
				dataGridView1.Rows.Add(dgvr);

				dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[0].Value = di.Directory;
				if (di.IncludeDirectories) {
					dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[1].Value = true;
				} else {
					dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[1].Value = false;
				}

				if (string.Equals(di.Directory, ced.DefaultPath, StringComparison.OrdinalIgnoreCase)) {
					dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[2].Value = true;
				} else {
					dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[2].Value = false;
				}

				// Four columns means the desk collection. A row whose saved default archive is not
				// among the archive folders shows the archive's own default folder name instead.
				if (dataGridView1.Columns.Count == 4) {
					if (Commns.MW.Archive.Collection.Exists(x => x.Directory.Equals(di.DefaultArchive))) {
						dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[3].Value = Path.GetFileName(di.DefaultArchive);
					} else {
						dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[3].Value = Path.GetFileName(Commns.MW.Archive.DefaultPath);
					}
				}

				dataGridView1.RefreshEdit();
			}
		}

		private void dataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
			if (e.ColumnIndex > -1) {
				if (e.RowIndex > -1 && e.Button == MouseButtons.Left) {
					Checkbox(e.RowIndex, e.ColumnIndex);
				}
			}
		}

		/// <summary>
		/// Any cell selection selects its whole row, so removeButton and changeButton, which read
		/// SelectedRows, act on the row of the current cell.
		/// </summary>
		private void dataGridView1_SelectionChanged(object sender, EventArgs e) {
			if (dataGridView1.SelectedCells.Count > 0) {
				foreach (DataGridViewRow i in dataGridView1.Rows) {
					i.Selected = i.Cells.Contains(dataGridView1.CurrentCell);
				}
			}
		}

		private void addButton_Click(object sender, EventArgs e) {
			folderBrowserDialog.SelectedPath = "";
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK) {
				DataGridViewRow dgvr = new DataGridViewRow();
				dataGridView1.Rows.Add(dgvr);
				dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[0].Value = folderBrowserDialog.SelectedPath;
				dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[1].Value = true;
				// The first folder added to an empty grid becomes the default; later ones start
				// unchecked.
				dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[2].Value = (dataGridView1.Rows.Count == 1);
				if (dataGridView1.Columns.Count > 3)
					dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[3].Value = Path.GetFileName(Commns.MW.Archive.DefaultPath);
			}
		}

		private void removeButton_Click(object sender, EventArgs e) {
			foreach (DataGridViewRow i in dataGridView1.SelectedRows) {
				dataGridView1.Rows.Remove(i);
			}

			// if there is no default
			if (!dataGridView1.Rows.Cast<DataGridViewRow>().Any(x => (bool)x.Cells[2].Value)) {
				if (dataGridView1.Rows.Count > 0) {
					// set first one as default: the first that shows its subfolders (so that a
					// new folder made there shows), else the first
					var ii = dataGridView1.Rows.Cast<DataGridViewRow>().FirstOrDefault(x => (bool)x.Cells[1].Value);
					if (ii == null) {
						ii = dataGridView1.Rows[0];
					}
					ii.Cells[2].Value = true;
				}
			}
		}

		// The tags whose items the collection shows besides its folders' (or, for the excluded
		// ones, leaves out).
		private void tagsButton_Click(object sender, EventArgs e) {
			// One handler serves both tag buttons; the sender decides whether the excluded tags
			// are edited, and SelectTags gets StartCollection itself rather than the grid rows.
			using (SelectTags form = new SelectTags(StartCollection, sender == excludedTagsButton))
				form.ShowDialog(this);
		}

		private void changeButton_Click(object sender, EventArgs e) {
			// With no selected row SelectedRows[0] throws and the browser opens on its previous
			// path; the count check below then skips the write-back.
			try {
				folderBrowserDialog.SelectedPath = (string)dataGridView1.SelectedRows[0].Cells[0].Value;
			} catch {
			}
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK && dataGridView1.SelectedRows.Count > 0) {
				dataGridView1.SelectedRows[0].Cells[0].Value = folderBrowserDialog.SelectedPath;
			}
		}

		/// <summary>
		/// Rows are read in grid order, so the collection keeps the on-screen order. With no
		/// default row checked, DefaultPath becomes an empty string; with several, the last checked
		/// row wins.
		/// </summary>
		protected override void OK() {
			List<MainWindow.DirInfo> d = new List<MainWindow.DirInfo>();
			string defaultpath = "";

			foreach (DataGridViewRow i in dataGridView1.Rows) {
				var di = new MainWindow.DirInfo(i.Cells[0].Value.ToString(), (bool)i.Cells[1].Value);
				if (dataGridView1.Columns.Count > 3) {
					// The combo value is a folder name; its index in the column's items maps back
					// to the archive collection entry, since both lists share one order. A name
					// missing from the items (an Archive without folders) falls back to the
					// archive's default path, as LoadData shows it.
					int archiveIndex = ((DataGridViewComboBoxColumn)dataGridView1.Columns[3]).Items.IndexOf(i.Cells[3].Value);
					di.DefaultArchive = archiveIndex > -1 ? Commns.MW.Archive.Collection[archiveIndex].Directory : Commns.MW.Archive.DefaultPath;
				} else {
					// Collections other than the desk store an empty default archive.
					di.DefaultArchive = "";
				}
				d.Add(di);

				// A row whose default cell holds null is skipped here instead of failing the cast.
				if (i.Cells[2].Value != null) {
					if ((bool)i.Cells[2].Value) {
						defaultpath = i.Cells[0].Value.ToString();
					}
				}
			}

			StartCollection.Collection = d;
			StartCollection.DefaultPath = defaultpath;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void SelectFolders_HelpRequested(object sender, HelpEventArgs e) {
			// Marking the request handled keeps it from going on to parent controls once the help
			// file opens.
			e.Handled = true;
			Help.ShowHelp(this, "desknofarchive.chm", HelpNavigator.Topic, Localizer.GetString(5091));
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The column order set here (folder, subfolders, default) fixes the cell indexes 0 to 2
		/// used throughout the dialog.
		/// </summary>
		private void InitializeComponent() {
			flp1 = new FlowLayoutPanel();
			dataGridView1 = new DataGridView();
			Folder = new DataGridViewTextBoxColumn();
			ShowSubfolders = new DataGridViewCheckBoxColumn();
			Default = new DataGridViewCheckBoxColumn();
			addButton = new Button();
			removeButton = new Button();
			changeButton = new Button();
			tagsButton = new Button();
			excludedTagsButton = new Button();
			((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
			mainFlowLayoutPanel.SuspendLayout();
			folderBrowserDialog = new FolderBrowserDialog();
			this.SuspendLayout();
			// dataGridView1
			dataGridView1.AllowUserToAddRows = false;
			dataGridView1.AllowUserToDeleteRows = false;
			dataGridView1.AllowUserToResizeColumns = false;
			dataGridView1.AllowUserToResizeRows = false;
			dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dataGridView1.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
			dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridView1.Columns.AddRange(new DataGridViewColumn[] { Folder, ShowSubfolders, Default });
			dataGridView1.EditMode = DataGridViewEditMode.EditOnEnter;
			dataGridView1.Dock = DockStyle.Fill;
			dataGridView1.MinimumSize = new System.Drawing.Size(588, 228);
			dataGridView1.RowHeadersVisible = false;
			dataGridView1.TabIndex = 0;
			dataGridView1.CellMouseClick += new DataGridViewCellMouseEventHandler(dataGridView1_CellMouseClick);
			dataGridView1.SelectionChanged += new EventHandler(dataGridView1_SelectionChanged);
			dataGridView1.KeyDown += new KeyEventHandler(dataGridView1_KeyDown);
			// Folder
			Folder.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			Folder.HeaderText = UiStrings.Folder;
			Folder.MinimumWidth = 300;
			Folder.ReadOnly = true;
			Folder.SortMode = DataGridViewColumnSortMode.NotSortable;
			// ShowSubfolders
			ShowSubfolders.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			ShowSubfolders.HeaderText = UiStrings.ShowSubfolders;
			ShowSubfolders.ReadOnly = true;
			ShowSubfolders.Resizable = DataGridViewTriState.False;
			ShowSubfolders.SortMode = DataGridViewColumnSortMode.NotSortable;
			ShowSubfolders.Width = 82;
			// Default
			Default.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			Default.HeaderText = UiStrings.DefaultFolder;
			Default.ReadOnly = true;
			Default.Resizable = DataGridViewTriState.False;
			Default.SortMode = DataGridViewColumnSortMode.NotSortable;
			Default.Width = 69;
			// addButton
			addButton.AutoSize = true;
			addButton.TabIndex = 1;
			addButton.Text = UiStrings.Add;
			addButton.UseVisualStyleBackColor = true;
			addButton.Click += new EventHandler(addButton_Click);
			// removeButton
			removeButton.AutoSize = true;
			removeButton.TabIndex = 2;
			removeButton.Text = UiStrings.Remove;
			removeButton.UseVisualStyleBackColor = true;
			removeButton.Click += new EventHandler(removeButton_Click);
			// changeButton
			changeButton.AutoSize = true;
			changeButton.TabIndex = 3;
			changeButton.Text = UiStrings.Change;
			changeButton.UseVisualStyleBackColor = true;
			changeButton.Click += new EventHandler(changeButton_Click);
			// tagsButton
			tagsButton.AutoSize = true;
			tagsButton.TabIndex = 4;
			tagsButton.Text = UiStrings.Tags;
			tagsButton.UseVisualStyleBackColor = true;
			tagsButton.Click += new EventHandler(tagsButton_Click);
			// excludedTagsButton
			excludedTagsButton.AutoSize = true;
			excludedTagsButton.TabIndex = 5;
			excludedTagsButton.Text = UiStrings.TagsExcluded;
			excludedTagsButton.UseVisualStyleBackColor = true;
			excludedTagsButton.Click += new EventHandler(tagsButton_Click);
			// flp1
			flp1.AutoSize = true;
			flp1.Controls.AddRange(new Control[] { addButton, removeButton, changeButton, tagsButton, excludedTagsButton });
			// mainFlowLayoutPanel
			mainFlowLayoutPanel.Controls.AddRange(new Control[] { dataGridView1, flp1, buttonsFlowLayoutPanel });
			// SelectFolders
			this.Text = UiStrings.SelectFolders;
			this.HelpRequested += new HelpEventHandler(SelectFolders_HelpRequested);
			((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
			mainFlowLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
