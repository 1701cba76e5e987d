namespace CyteNo {
	partial class AddTagChain {
		private System.ComponentModel.IContainer components = null;
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
		    this.components = new System.ComponentModel.Container ();
            enterTagsLabel = new System.Windows.Forms.Label();
            enterTagsTextBox  = new System.Windows.Forms.TextBox();
            color1Label1  = new System.Windows.Forms.Label();
            colorButton1  = new App.ColorPickerButton();
            color1Label2  = new System.Windows.Forms.Label();
            colorButton2  = new App.ColorPickerButton();
            this.SuspendLayout();
            this.enterTagsLabel.AutoSize = true;
            this.enterTagsLabel.Text = App.UiStrings.EnterTagChainNames;
            this.enterTagsTextBox.TextChanged += new System.EventHandler(this.EnterTagsTextBox_TextChanged);
            this.enterTagsTextBox.Size = new System.Drawing.Size(200, 0);
            this.color1Label1.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.color1Label1.AutoSize = true;
            this.color1Label1.Text = App.UiStrings.DefineColorOfFirstTag;
            this.colorButton1.BackColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.color1Label2.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.color1Label2.AutoSize = true;
            this.color1Label2.Text = App.UiStrings.DefineColorOfLastTag;
            this.colorButton2.BackColor = System.Drawing.Color.FromArgb(210, 210, 210);
            this.mainFlowLayoutPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.enterTagsLabel, this.enterTagsTextBox, this.color1Label1, this.colorButton1, this.color1Label2, this.colorButton2, this.buttonsFlowLayoutPanel });
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = App.UiStrings.AddTagChain;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(Form_HelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		private System.Windows.Forms.Label enterTagsLabel;
		private System.Windows.Forms.TextBox enterTagsTextBox;
		private System.Windows.Forms.Label color1Label1;
		private App.ColorPickerButton colorButton1;
		private System.Windows.Forms.Label color1Label2;
		private App.ColorPickerButton colorButton2;
	}
}
