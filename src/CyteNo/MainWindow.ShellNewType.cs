/*
 * Kinds of ShellNew entry the new-item menus tell apart.
 */
using System;
using System.Windows.Forms;

namespace CyteNo {
  public sealed partial class MainWindow : Form {
    public enum ShellNewType {
      NotDefined,
      NullFile,
      Data,
      FileName,
      Folder
    }
  }
}
