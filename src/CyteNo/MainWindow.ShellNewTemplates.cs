/*
 * Reads the shell's new-file templates from the classes root of the registry and builds the items
 * for the new-document menu, plus a list of template files taken from the database.
 * LoadShellNewTemplates does no UI work apart from creating items, and returns a tuple with the
 * menu items, the template items, the sorted template list and the index of one chosen extension.
 * ApplyShellNewMenus takes that tuple and installs it into the drop-downs. It also stores the list
 * and the index for later handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using App;

namespace CyteNo {
  public partial class MainWindow : Form {
    Tuple<ToolStripItem[], ToolStripItem[], List<ShellNew>, int> LoadShellNewTemplates () {
      ToolStripMenuItem[] extrasMenu;
      ToolStripItem[] collectionstoolstripitems = null;
      var extrasList = new List<ShellNew>();
      RegistryKey classesRoot = null;
      try {
        // Any failure reading this value leaves showSystemFiles unchanged.
        Commns.ItemsC.showSystemFiles =
        Registry.CurrentUser.OpenSubKey(Localizer.GetString(1292)).
        GetValue(Localizer.GetString(1411)).ToString() != Localizer.GetString(1442);
      }
      catch { }
      RegistryKey templateRegPath = null, shellNewReg = null;
      ShellNew specimen = null;
      try {
        classesRoot = Registry.ClassesRoot;

        var subKeyNames = classesRoot.GetSubKeyNames();
        foreach (var subKey in subKeyNames) {
          // Each matching subkey reuses the two key variables, disposing the previous key before
          // opening the next.
          if (subKey.StartsWith(Localizer.GetString(1445))) {
            if (templateRegPath != null)
              templateRegPath.Dispose();
            templateRegPath = classesRoot.OpenSubKey(subKey);
            if (templateRegPath.GetValue("") != null) {
              try {
                if (shellNewReg != null)
                  shellNewReg.Dispose();
                // The ShellNew-style subkey is looked for first under the class named by the
                // default value, then directly under the extension key.
                shellNewReg = templateRegPath.OpenSubKey(Path.Combine(templateRegPath.GetValue("").ToString(), Localizer.GetString(1448)));
                if (shellNewReg == null)
                  shellNewReg = templateRegPath.OpenSubKey(Localizer.GetString(1448));
                if (shellNewReg != null) {
                  var templateShellNew = new ShellNew();
                  // Which values are present sets the type: the first value alone gives an empty
                  // file, a name value gives a file to copy, a data value gives raw bytes. A key
                  // with none of these is skipped.
                  if (shellNewReg.GetValue(Localizer.GetString(1465)) != null &&
                      shellNewReg.GetValue(Localizer.GetString(1482)) == null) {
                    templateShellNew.Type = ShellNewType.NullFile;
                  }
                  else if (shellNewReg.GetValue(Localizer.GetString(1497)) != null) {

                    templateShellNew.Type = ShellNewType.FileName;
                    templateShellNew.NewInstruction = shellNewReg.GetValue(Localizer.GetString(1497)).ToString();
                  }
                  else if (shellNewReg.GetValue(Localizer.GetString(1514)) != null) {
                    templateShellNew.Type = ShellNewType.Data;
                    templateShellNew.BNewInstruction = (byte[])shellNewReg.GetValue(Localizer.GetString(1514));
                  }
                  else
                    templateShellNew = null;
                  if (templateShellNew != null) {
                    templateShellNew.Extension = subKey;
                    extrasList.Add(templateShellNew);
                    // The extension matching this string is remembered so its position in the
                    // sorted list can be returned.
                    if (String.Equals(Localizer.GetString(1523), subKey, StringComparison.OrdinalIgnoreCase))
                      specimen = templateShellNew;
                  }
                }
              }
              catch { }
            }
          }
          else if (Convert.ToChar(subKey.Substring(0, 1)) > '.')
            break;
        }
      }
      catch {
        // A registry failure shows a notification instead of throwing; templates read before it
        // are still kept.
        var item = new NotificationItem();
        item.Text = UiStrings.CannotReadRegistry;
        item.Icon = SystemIcons.Error;
        notifyBox.AddMessage(item);
      }
      finally {
        // Only the last opened subkeys are disposed here; the loop disposes each earlier one
        // before it opens the next.
        if (classesRoot != null)
          classesRoot.Dispose();

        if (templateRegPath != null)
          templateRegPath.Dispose();

        if (shellNewReg != null)
          shellNewReg.Dispose();
      }
      // Slot 0 holds the templates item and slot 1 the new-folder item, so template i goes to slot
      // i+2; three templates give an array of five.
      extrasMenu = new ToolStripMenuItem[extrasList.Count + 2];
      var specimenFileIndex = -1;
      try {
        extrasList.Sort(CompareShellNewTypes);
        if (specimen != null)
          specimenFileIndex = extrasList.IndexOf(specimen);
        extrasMenu[0] = templatesToolStripMenuItem;
        try {
          lock (Commns.EOCLocker) {
            // Distinct paths tagged 1 are read under the shared context lock, and only files that
            // exist become items. Any failure leaves the template items null.
            using (var cnt = new EntityObjectContext(Commns.EntityConnectionString)) collectionstoolstripitems = (from data in cnt.data
                                                                                                                 where data.tagid == 1
                                                                                                                 select data.files.path).Distinct().ToList().
                                                                                                                         Where(FileExistsAt).Select(CreateToolStripItem).ToArray();
          }
        } catch { }
        extrasMenu[1] = new SystemImageMenuItem() {
          Image = ImageResources.RAM,
          SystemImageIndex = IconsCollection.FolderIconIndex,
          Text = UiStrings.Folder,
        };
        extrasMenu[1].Click += OnNewFolderClick;

        for (int i = 0; i < extrasList.Count; i++) {
          var templateMenuItem = new SystemImageMenuItem();
          templateMenuItem.Image = ImageResources.RAM;
          templateMenuItem.Tag = extrasList[i].Extension;
          templateMenuItem.SystemImageIndex = IconsCollection.GetIconIndex((string)templateMenuItem.Tag, true);
          templateMenuItem.Text = IconsCollection.GetFileTypeName(extrasList[i].Extension);
          templateMenuItem.Click += ShellNewClick;
          templateMenuItem.MouseUp += ShellNewClickMiddle;
          extrasMenu[i + 2] = templateMenuItem;
        }
      }

      catch (Exception ex) {
        // On failure the index is reset to 0 and the menu may be only partly filled.
        specimenFileIndex = 0;
        Commns.ReportException(ex);
      }
      return Tuple.Create((ToolStripItem[])extrasMenu, collectionstoolstripitems, extrasList, specimenFileIndex);
    }

    /// <summary>
    /// Must run where the menus can be touched. The database items go first, then the fixed
    /// separator and the add and edit items.
    /// </summary>
    void ApplyShellNewMenus(Tuple<ToolStripItem[], ToolStripItem[], List<ShellNew>, int> item) {
      ShellNewList = item.Item3;
      newDocumentToolStripDropDownMenu.Items.Clear();
      newDocumentToolStripDropDownMenu.Items.AddRange(item.Item1);
      templatesToolStripDropDown.Items.Clear();
      if (item.Item2 != null)
        templatesToolStripDropDown.Items.AddRange(item.Item2);
      templatesToolStripDropDown.Items.AddRange(new ToolStripItem[] { 
        toolStripSeparator10, addTemplatesToolStripMenuItem, editTemplatesToolStripMenuItem
      });
      Handlers.ZipIndex = item.Item4;
    }
  }
}
