/*
 * Base dialog whose OK button calls the subclass's OK override; Cancel sets DialogResult.Cancel.
 */
using System;
using System.Windows.Forms;

namespace CyteNo.UserControls {
    public abstract partial class BasicDialog : Form {
	    public BasicDialog() {
		    InitializeComponent();
	    }
	    protected abstract void OK();
	    private void okButton_Click(object sender, EventArgs e) {
		    OK();
	    }
    }
}
