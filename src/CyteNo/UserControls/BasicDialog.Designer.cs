namespace CyteNo.UserControls {
    partial class BasicDialog {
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
		    this.mainFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            okButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            buttonsFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            SuspendLayout();
            this.okButton.AutoSize = true;
            this.okButton.TabIndex = 1;
            this.okButton.Text = App.UiStrings.OK;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.cancelButton.AutoSize = true;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = App.UiStrings.Cancel;
            this.cancelButton.UseVisualStyleBackColor = true;
            this.mainFlowLayoutPanel.AutoSize = true;
            this.mainFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.mainFlowLayoutPanel.Padding = new System.Windows.Forms.Padding(8);
            this.mainFlowLayoutPanel.TabIndex = 0;
            this.buttonsFlowLayoutPanel.AutoSize = true;
            this.buttonsFlowLayoutPanel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonsFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonsFlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonsFlowLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.buttonsFlowLayoutPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.cancelButton, this.okButton });
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.mainFlowLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Size = new System.Drawing.Size(0, 0);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
	    }
	    protected System.Windows.Forms.FlowLayoutPanel mainFlowLayoutPanel;
        protected System.Windows.Forms.FlowLayoutPanel buttonsFlowLayoutPanel;
        protected System.Windows.Forms.Button okButton;
        protected System.Windows.Forms.Button cancelButton;
    }
}
