namespace MMTransfer
{
    partial class MMapControl
    {
        private System.ComponentModel.IContainer components = null;
        private AxmountainsLib.AxMountainX MountainsControl;
        private System.Windows.Forms.Panel panelControl;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MMapControl));
            this.panelControl = new System.Windows.Forms.Panel();
            this.MountainsControl = new AxmountainsLib.AxMountainX();
            this.panelControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MountainsControl)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl
            // 
            this.panelControl.Controls.Add(this.MountainsControl);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl.Location = new System.Drawing.Point(0, 0);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(812, 467);
            this.panelControl.TabIndex = 0;
            // 
            // MountainsControl
            // 
            this.MountainsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MountainsControl.Enabled = true;
            this.MountainsControl.Location = new System.Drawing.Point(2, 2);
            this.MountainsControl.Name = "MountainsControl";
            this.MountainsControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("MountainsControl.OcxState")));
            this.MountainsControl.Size = new System.Drawing.Size(808, 463);
            this.MountainsControl.TabIndex = 1;
            this.MountainsControl.OnDocumentTitleChanged += new AxmountainsLib.IMountainsEvents_OnDocumentTitleChangedEventHandler(this.MountainsControl_OnDocumentTitleChanged);
            this.MountainsControl.OnDocumentModified += new AxmountainsLib.IMountainsEvents_OnDocumentModifiedEventHandler(this.MountainsControl_OnDocumentModified);
            // 
            // MMapControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelControl);
            this.Name = "MMapControl";
            this.Size = new System.Drawing.Size(812, 467);
            this.panelControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MountainsControl)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
