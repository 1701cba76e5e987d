using System;
using System.Windows.Forms;

namespace CyteNo {
  public sealed partial class MainWindow : Form {
    /// <summary>
    /// One template entry per file-type key; Type decides which of NewInstruction or
    /// BNewInstruction is set.
    /// </summary>
    [Serializable]
    public class ShellNew {
      public ShellNewType Type;
      public string NewInstruction;
      public byte[] BNewInstruction;
      public string Extension;
    }

    public enum ShellNewType {
      NotDefined,
      NullFile,
      Data,
      FileName
    }
  }
}
