namespace MMTransfer
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Button btnCommandBar;
        private System.Windows.Forms.Button btnLogShowHide;
        private System.Windows.Forms.Label labelState;
        private System.Windows.Forms.FlowLayoutPanel panelCommands;
        private System.Windows.Forms.Label labelSensorCount;
        private System.Windows.Forms.ListBox listBoxSensors;
        private System.Windows.Forms.Button btnUpdateList;
        private System.Windows.Forms.Label labelSensorDetails;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnDisconnect;
        private System.Windows.Forms.CheckBox checkBoxUseAccelerator;
        private System.Windows.Forms.Label labelProfileCount;
        private System.Windows.Forms.NumericUpDown numericProfileCount;
        private System.Windows.Forms.Button btnSnapshot;
        private System.Windows.Forms.Button btnSaveLogFileAs;
        private System.Windows.Forms.Button btnBandwidthTool;
        private System.Windows.Forms.Button btnQuit;
        private System.Windows.Forms.Label labelVersions;
        private System.Windows.Forms.ListBox listBoxLog;
        private System.Windows.Forms.Panel panelViewer;
        private System.Windows.Forms.Timer timerState;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelTop = new System.Windows.Forms.Panel();
            this.btnCommandBar = new System.Windows.Forms.Button();
            this.btnLogShowHide = new System.Windows.Forms.Button();
            this.labelState = new System.Windows.Forms.Label();
            this.panelCommands = new System.Windows.Forms.FlowLayoutPanel();
            this.labelSensorCount = new System.Windows.Forms.Label();
            this.listBoxSensors = new System.Windows.Forms.ListBox();
            this.btnUpdateList = new System.Windows.Forms.Button();
            this.labelSensorDetails = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.checkBoxUseAccelerator = new System.Windows.Forms.CheckBox();
            this.labelProfileCount = new System.Windows.Forms.Label();
            this.numericProfileCount = new System.Windows.Forms.NumericUpDown();
            this.btnSnapshot = new System.Windows.Forms.Button();
            this.btnSaveLogFileAs = new System.Windows.Forms.Button();
            this.btnBandwidthTool = new System.Windows.Forms.Button();
            this.btnQuit = new System.Windows.Forms.Button();
            this.labelVersions = new System.Windows.Forms.Label();
            this.listBoxLog = new System.Windows.Forms.ListBox();
            this.panelViewer = new System.Windows.Forms.Panel();
            this.timerState = new System.Windows.Forms.Timer(this.components);
            this.panelTop.SuspendLayout();
            this.panelCommands.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericProfileCount)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.labelState);
            this.panelTop.Controls.Add(this.btnLogShowHide);
            this.panelTop.Controls.Add(this.btnCommandBar);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1100, 30);
            // 
            // btnCommandBar
            // 
            this.btnCommandBar.Location = new System.Drawing.Point(3, 3);
            this.btnCommandBar.Name = "btnCommandBar";
            this.btnCommandBar.Size = new System.Drawing.Size(150, 24);
            this.btnCommandBar.Click += new System.EventHandler(this.btnCommandBar_Click);
            // 
            // btnLogShowHide
            // 
            this.btnLogShowHide.Location = new System.Drawing.Point(159, 3);
            this.btnLogShowHide.Name = "btnLogShowHide";
            this.btnLogShowHide.Size = new System.Drawing.Size(150, 24);
            this.btnLogShowHide.Click += new System.EventHandler(this.btnLogShowHide_Click);
            // 
            // labelState
            // 
            this.labelState.AutoSize = true;
            this.labelState.Location = new System.Drawing.Point(320, 8);
            this.labelState.Name = "labelState";
            // 
            // panelCommands
            // 
            this.panelCommands.AutoScroll = true;
            this.panelCommands.Controls.Add(this.labelSensorCount);
            this.panelCommands.Controls.Add(this.listBoxSensors);
            this.panelCommands.Controls.Add(this.btnUpdateList);
            this.panelCommands.Controls.Add(this.labelSensorDetails);
            this.panelCommands.Controls.Add(this.btnConnect);
            this.panelCommands.Controls.Add(this.btnDisconnect);
            this.panelCommands.Controls.Add(this.checkBoxUseAccelerator);
            this.panelCommands.Controls.Add(this.labelProfileCount);
            this.panelCommands.Controls.Add(this.numericProfileCount);
            this.panelCommands.Controls.Add(this.btnSnapshot);
            this.panelCommands.Controls.Add(this.btnSaveLogFileAs);
            this.panelCommands.Controls.Add(this.btnBandwidthTool);
            this.panelCommands.Controls.Add(this.btnQuit);
            this.panelCommands.Controls.Add(this.labelVersions);
            this.panelCommands.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelCommands.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.panelCommands.Name = "panelCommands";
            this.panelCommands.Size = new System.Drawing.Size(340, 560);
            this.panelCommands.WrapContents = false;
            // 
            // labelSensorCount
            // 
            this.labelSensorCount.AutoSize = true;
            this.labelSensorCount.Name = "labelSensorCount";
            // 
            // listBoxSensors
            // 
            this.listBoxSensors.HorizontalScrollbar = true;
            this.listBoxSensors.Name = "listBoxSensors";
            this.listBoxSensors.Size = new System.Drawing.Size(310, 82);
            this.listBoxSensors.SelectedIndexChanged += new System.EventHandler(this.listBoxSensors_SelectedIndexChanged);
            // 
            // btnUpdateList
            // 
            this.btnUpdateList.Name = "btnUpdateList";
            this.btnUpdateList.Size = new System.Drawing.Size(150, 24);
            this.btnUpdateList.Click += new System.EventHandler(this.btnUpdateList_Click);
            // 
            // labelSensorDetails
            // 
            this.labelSensorDetails.AutoSize = true;
            this.labelSensorDetails.MaximumSize = new System.Drawing.Size(310, 0);
            this.labelSensorDetails.Name = "labelSensorDetails";
            // 
            // btnConnect
            // 
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(150, 24);
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(150, 24);
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // checkBoxUseAccelerator
            // 
            this.checkBoxUseAccelerator.AutoSize = true;
            this.checkBoxUseAccelerator.Name = "checkBoxUseAccelerator";
            this.checkBoxUseAccelerator.CheckedChanged += new System.EventHandler(this.checkBoxUseAccelerator_CheckedChanged);
            // 
            // labelProfileCount
            // 
            this.labelProfileCount.AutoSize = true;
            this.labelProfileCount.Name = "labelProfileCount";
            // 
            // numericProfileCount
            // 
            this.numericProfileCount.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numericProfileCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericProfileCount.Name = "numericProfileCount";
            this.numericProfileCount.Size = new System.Drawing.Size(100, 20);
            this.numericProfileCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericProfileCount.ValueChanged += new System.EventHandler(this.numericProfileCount_ValueChanged);
            // 
            // btnSnapshot
            // 
            this.btnSnapshot.Name = "btnSnapshot";
            this.btnSnapshot.Size = new System.Drawing.Size(150, 24);
            this.btnSnapshot.Click += new System.EventHandler(this.btnSnapshot_Click);
            // 
            // btnSaveLogFileAs
            // 
            this.btnSaveLogFileAs.Name = "btnSaveLogFileAs";
            this.btnSaveLogFileAs.Size = new System.Drawing.Size(150, 24);
            this.btnSaveLogFileAs.Click += new System.EventHandler(this.btnSaveLogFileAs_Click);
            // 
            // btnBandwidthTool
            // 
            this.btnBandwidthTool.Name = "btnBandwidthTool";
            this.btnBandwidthTool.Size = new System.Drawing.Size(150, 24);
            this.btnBandwidthTool.Text = "Bandwidth Tool";
            this.btnBandwidthTool.Click += new System.EventHandler(this.btnBandwidthTool_Click);
            // 
            // btnQuit
            // 
            this.btnQuit.Name = "btnQuit";
            this.btnQuit.Size = new System.Drawing.Size(150, 24);
            this.btnQuit.Click += new System.EventHandler(this.btnQuit_Click);
            // 
            // labelVersions
            // 
            this.labelVersions.AutoSize = true;
            this.labelVersions.Name = "labelVersions";
            // 
            // listBoxLog
            // 
            this.listBoxLog.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.listBoxLog.HorizontalScrollbar = true;
            this.listBoxLog.Name = "listBoxLog";
            this.listBoxLog.Size = new System.Drawing.Size(1100, 160);
            // 
            // panelViewer
            // 
            this.panelViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelViewer.Name = "panelViewer";
            // 
            // timerState
            // 
            this.timerState.Interval = 50;
            this.timerState.Tick += new System.EventHandler(this.timerState_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 750);
            this.Controls.Add(this.panelViewer);
            this.Controls.Add(this.panelCommands);
            this.Controls.Add(this.listBoxLog);
            this.Controls.Add(this.panelTop);
            this.Name = "MainForm";
            this.Text = "MMTransfer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.panelCommands.ResumeLayout(false);
            this.panelCommands.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericProfileCount)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
