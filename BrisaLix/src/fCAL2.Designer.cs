namespace BrisaLix
{
    partial class fCAL2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fCAL2));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.spRoot = new System.Windows.Forms.SplitContainer();
            this.pnlWrench = new System.Windows.Forms.Panel();
            this.tlpDevice = new System.Windows.Forms.TableLayoutPanel();
            this.pbWrench = new System.Windows.Forms.PictureBox();
            this.lbName = new System.Windows.Forms.Label();
            this.tbSerial = new System.Windows.Forms.TextBox();
            this.lbSer = new System.Windows.Forms.Label();
            this.lbWName = new System.Windows.Forms.Label();
            this.lbStatus = new System.Windows.Forms.Label();
            this.lbMCounter = new System.Windows.Forms.Label();
            this.lbWStatus = new System.Windows.Forms.Label();
            this.lbNotice = new System.Windows.Forms.Label();
            this.tlpSwitch = new System.Windows.Forms.TableLayoutPanel();
            this.rbAngle = new System.Windows.Forms.RadioButton();
            this.rbTorque = new System.Windows.Forms.RadioButton();
            this.tabRoot = new System.Windows.Forms.TabControl();
            this.tabOverLoad = new System.Windows.Forms.TabPage();
            this.tlpOverLoad = new System.Windows.Forms.TableLayoutPanel();
            this.rtbExportOver = new System.Windows.Forms.RichTextBox();
            this.btnExpOverLoad = new System.Windows.Forms.Button();
            this.btnUnblockWrench = new System.Windows.Forms.Button();
            this.rtbUnlock = new System.Windows.Forms.RichTextBox();
            this.tabRecal = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.rtbRecaliDetail = new System.Windows.Forms.RichTextBox();
            this.btnResetCal = new System.Windows.Forms.Button();
            this.rtbRecaliDesc = new System.Windows.Forms.RichTextBox();
            this.lbCalDate = new System.Windows.Forms.Label();
            this.dpCalDate = new System.Windows.Forms.DateTimePicker();
            this.btnSetCalDate = new System.Windows.Forms.Button();
            this.tabReadj = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabAngle = new System.Windows.Forms.TabPage();
            this.tlpAngle = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.nudAnglePoints = new System.Windows.Forms.NumericUpDown();
            this.btnDefAngleK = new System.Windows.Forms.Button();
            this.btnAngleFixP = new System.Windows.Forms.Button();
            this.btnReTorqueDone = new System.Windows.Forms.Button();
            this.btnWriteAngleK = new System.Windows.Forms.Button();
            this.btnCaliAngle = new System.Windows.Forms.Button();
            this.dgvAngle = new System.Windows.Forms.DataGridView();
            this.tabTorque = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbDirection = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.nudTorqPoints = new System.Windows.Forms.NumericUpDown();
            this.dgvTorque = new System.Windows.Forms.DataGridView();
            this.btnDone = new System.Windows.Forms.Button();
            this.btnWriteTorque = new System.Windows.Forms.Button();
            this.btnCalTorque = new System.Windows.Forms.Button();
            this.imgWrenches = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.spRoot)).BeginInit();
            this.spRoot.Panel1.SuspendLayout();
            this.spRoot.Panel2.SuspendLayout();
            this.spRoot.SuspendLayout();
            this.pnlWrench.SuspendLayout();
            this.tlpDevice.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWrench)).BeginInit();
            this.tlpSwitch.SuspendLayout();
            this.tabRoot.SuspendLayout();
            this.tabOverLoad.SuspendLayout();
            this.tlpOverLoad.SuspendLayout();
            this.tabRecal.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabReadj.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabAngle.SuspendLayout();
            this.tlpAngle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnglePoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAngle)).BeginInit();
            this.tabTorque.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTorqPoints)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTorque)).BeginInit();
            this.SuspendLayout();
            // 
            // spRoot
            // 
            this.spRoot.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.spRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spRoot.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spRoot.Location = new System.Drawing.Point(0, 0);
            this.spRoot.Margin = new System.Windows.Forms.Padding(4);
            this.spRoot.Name = "spRoot";
            this.spRoot.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.spRoot.Panel1.Controls.Add(this.pnlWrench);
            this.spRoot.Panel1.Controls.Add(this.lbNotice);
            this.spRoot.Panel2.Controls.Add(this.tlpSwitch);
            this.spRoot.Panel2.Controls.Add(this.tabRoot);
            this.spRoot.Size = new System.Drawing.Size(818, 682);
            this.spRoot.SplitterDistance = 191;
            this.spRoot.SplitterWidth = 6;
            this.spRoot.TabIndex = 0;
            // 
            // pnlWrench
            // 
            this.pnlWrench.BackColor = System.Drawing.Color.White;
            this.pnlWrench.Controls.Add(this.tlpDevice);
            this.pnlWrench.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlWrench.Location = new System.Drawing.Point(0, 0);
            this.pnlWrench.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pnlWrench.Name = "pnlWrench";
            this.pnlWrench.Size = new System.Drawing.Size(816, 189);
            this.pnlWrench.TabIndex = 98;
            // 
            // tlpDevice
            // 
            this.tlpDevice.ColumnCount = 3;
            this.tlpDevice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tlpDevice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tlpDevice.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpDevice.Controls.Add(this.pbWrench, 0, 0);
            this.tlpDevice.Controls.Add(this.lbName, 0, 2);
            this.tlpDevice.Controls.Add(this.tbSerial, 1, 3);
            this.tlpDevice.Controls.Add(this.lbSer, 0, 3);
            this.tlpDevice.Controls.Add(this.lbWName, 1, 2);
            this.tlpDevice.Controls.Add(this.lbStatus, 0, 4);
            this.tlpDevice.Controls.Add(this.lbMCounter, 2, 2);
            this.tlpDevice.Controls.Add(this.lbWStatus, 1, 4);
            this.tlpDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpDevice.Location = new System.Drawing.Point(0, 0);
            this.tlpDevice.Name = "tlpDevice";
            this.tlpDevice.Padding = new System.Windows.Forms.Padding(1);
            this.tlpDevice.RowCount = 6;
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tlpDevice.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tlpDevice.Size = new System.Drawing.Size(816, 189);
            this.tlpDevice.TabIndex = 100;
            // 
            // pbWrench
            // 
            this.tlpDevice.SetColumnSpan(this.pbWrench, 3);
            this.pbWrench.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbWrench.ErrorImage = null;
            this.pbWrench.Image = global::BrisaLix.Properties.Resources.Garant_DTW;
            this.pbWrench.InitialImage = global::BrisaLix.Properties.Resources.Garant_DTW;
            this.pbWrench.Location = new System.Drawing.Point(4, 3);
            this.pbWrench.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.pbWrench.Name = "pbWrench";
            this.tlpDevice.SetRowSpan(this.pbWrench, 2);
            this.pbWrench.Size = new System.Drawing.Size(808, 86);
            this.pbWrench.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbWrench.TabIndex = 1;
            this.pbWrench.TabStop = false;
            this.pbWrench.Click += new System.EventHandler(this.pbWrench_Click);
            // 
            // lbName
            // 
            this.lbName.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lbName.AutoSize = true;
            this.lbName.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbName.Location = new System.Drawing.Point(138, 93);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(63, 19);
            this.lbName.TabIndex = 99;
            this.lbName.Text = "NAME:";
            // 
            // tbSerial
            // 
            this.tbSerial.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tbSerial.BackColor = System.Drawing.Color.White;
            this.tbSerial.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbSerial.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbSerial.Location = new System.Drawing.Point(207, 118);
            this.tbSerial.Name = "tbSerial";
            this.tbSerial.Size = new System.Drawing.Size(142, 19);
            this.tbSerial.TabIndex = 97;
            this.tbSerial.TabStop = false;
            this.tbSerial.TextChanged += new System.EventHandler(this.tbSerial_TextChanged);
            // 
            // lbSer
            // 
            this.lbSer.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lbSer.AutoSize = true;
            this.lbSer.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSer.Location = new System.Drawing.Point(54, 117);
            this.lbSer.Name = "lbSer";
            this.lbSer.Size = new System.Drawing.Size(147, 19);
            this.lbSer.TabIndex = 99;
            this.lbSer.Text = "SERIAL NUMBER:";
            // 
            // lbWName
            // 
            this.lbWName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbWName.AutoSize = true;
            this.lbWName.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWName.Location = new System.Drawing.Point(207, 93);
            this.lbWName.Name = "lbWName";
            this.lbWName.Size = new System.Drawing.Size(61, 19);
            this.lbWName.TabIndex = 99;
            this.lbWName.Text = "Wrench";
            // 
            // lbStatus
            // 
            this.lbStatus.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lbStatus.AutoSize = true;
            this.lbStatus.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStatus.Location = new System.Drawing.Point(129, 141);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(72, 19);
            this.lbStatus.TabIndex = 99;
            this.lbStatus.Text = "STATUS:";
            // 
            // lbMCounter
            // 
            this.lbMCounter.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbMCounter.AutoSize = true;
            this.lbMCounter.Location = new System.Drawing.Point(410, 105);
            this.lbMCounter.Name = "lbMCounter";
            this.lbMCounter.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.tlpDevice.SetRowSpan(this.lbMCounter, 2);
            this.lbMCounter.Size = new System.Drawing.Size(208, 19);
            this.lbMCounter.TabIndex = 100;
            this.lbMCounter.Text = "Total measurement counter: 1";
            this.lbMCounter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbWStatus
            // 
            this.lbWStatus.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbWStatus.AutoSize = true;
            this.tlpDevice.SetColumnSpan(this.lbWStatus, 2);
            this.lbWStatus.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbWStatus.Location = new System.Drawing.Point(207, 141);
            this.lbWStatus.Name = "lbWStatus";
            this.lbWStatus.Size = new System.Drawing.Size(51, 19);
            this.lbWStatus.TabIndex = 99;
            this.lbWStatus.Text = "Status";
            // 
            // lbNotice
            // 
            this.lbNotice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbNotice.Font = new System.Drawing.Font("Times New Roman", 32F, System.Drawing.FontStyle.Bold);
            this.lbNotice.Location = new System.Drawing.Point(0, 0);
            this.lbNotice.Name = "lbNotice";
            this.lbNotice.Size = new System.Drawing.Size(816, 189);
            this.lbNotice.TabIndex = 2;
            this.lbNotice.Text = "Please insert USB Dongle.";
            this.lbNotice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tlpSwitch
            // 
            this.tlpSwitch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tlpSwitch.BackColor = System.Drawing.SystemColors.Control;
            this.tlpSwitch.ColumnCount = 2;
            this.tlpSwitch.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpSwitch.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpSwitch.Controls.Add(this.rbAngle, 1, 0);
            this.tlpSwitch.Controls.Add(this.rbTorque, 0, 0);
            this.tlpSwitch.Location = new System.Drawing.Point(609, 0);
            this.tlpSwitch.Name = "tlpSwitch";
            this.tlpSwitch.RowCount = 1;
            this.tlpSwitch.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpSwitch.Size = new System.Drawing.Size(197, 38);
            this.tlpSwitch.TabIndex = 11;
            // 
            // rbAngle
            // 
            this.rbAngle.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.rbAngle.AutoSize = true;
            this.rbAngle.Location = new System.Drawing.Point(101, 5);
            this.rbAngle.Name = "rbAngle";
            this.rbAngle.Padding = new System.Windows.Forms.Padding(2);
            this.rbAngle.Size = new System.Drawing.Size(70, 27);
            this.rbAngle.TabIndex = 0;
            this.rbAngle.Text = "Angle";
            this.rbAngle.UseVisualStyleBackColor = true;
            // 
            // rbTorque
            // 
            this.rbTorque.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.rbTorque.AutoSize = true;
            this.rbTorque.Checked = true;
            this.rbTorque.Location = new System.Drawing.Point(17, 5);
            this.rbTorque.Name = "rbTorque";
            this.rbTorque.Padding = new System.Windows.Forms.Padding(2);
            this.rbTorque.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.rbTorque.Size = new System.Drawing.Size(78, 27);
            this.rbTorque.TabIndex = 0;
            this.rbTorque.TabStop = true;
            this.rbTorque.Text = "Torque";
            this.rbTorque.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.rbTorque.UseVisualStyleBackColor = true;
            this.rbTorque.CheckedChanged += new System.EventHandler(this.rbTorque_CheckedChanged);
            // 
            // tabRoot
            // 
            this.tabRoot.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this.tabRoot.Controls.Add(this.tabOverLoad);
            this.tabRoot.Controls.Add(this.tabRecal);
            this.tabRoot.Controls.Add(this.tabReadj);
            this.tabRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabRoot.HotTrack = true;
            this.tabRoot.ItemSize = new System.Drawing.Size(180, 32);
            this.tabRoot.Location = new System.Drawing.Point(0, 0);
            this.tabRoot.Margin = new System.Windows.Forms.Padding(1);
            this.tabRoot.Name = "tabRoot";
            this.tabRoot.Padding = new System.Drawing.Point(3, 3);
            this.tabRoot.SelectedIndex = 0;
            this.tabRoot.Size = new System.Drawing.Size(816, 483);
            this.tabRoot.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabRoot.TabIndex = 1;
            this.tabRoot.SelectedIndexChanged += new System.EventHandler(this.tabRoot_SelectedIndexChanged);
            this.tabRoot.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabRoot_Selecting);
            // 
            // tabOverLoad
            // 
            this.tabOverLoad.Controls.Add(this.tlpOverLoad);
            this.tabOverLoad.Location = new System.Drawing.Point(4, 36);
            this.tabOverLoad.Name = "tabOverLoad";
            this.tabOverLoad.Padding = new System.Windows.Forms.Padding(3);
            this.tabOverLoad.Size = new System.Drawing.Size(808, 443);
            this.tabOverLoad.TabIndex = 0;
            this.tabOverLoad.Text = "Overload Info";
            this.tabOverLoad.UseVisualStyleBackColor = true;
            // 
            // tlpOverLoad
            // 
            this.tlpOverLoad.ColumnCount = 2;
            this.tlpOverLoad.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 66.84073F));
            this.tlpOverLoad.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.15927F));
            this.tlpOverLoad.Controls.Add(this.rtbExportOver, 0, 1);
            this.tlpOverLoad.Controls.Add(this.btnExpOverLoad, 1, 1);
            this.tlpOverLoad.Controls.Add(this.btnUnblockWrench, 1, 0);
            this.tlpOverLoad.Controls.Add(this.rtbUnlock, 0, 0);
            this.tlpOverLoad.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpOverLoad.Location = new System.Drawing.Point(3, 3);
            this.tlpOverLoad.Name = "tlpOverLoad";
            this.tlpOverLoad.RowCount = 2;
            this.tlpOverLoad.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 21.75325F));
            this.tlpOverLoad.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 78.24675F));
            this.tlpOverLoad.Size = new System.Drawing.Size(802, 437);
            this.tlpOverLoad.TabIndex = 3;
            // 
            // rtbExportOver
            // 
            this.rtbExportOver.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbExportOver.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbExportOver.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.rtbExportOver.Location = new System.Drawing.Point(3, 98);
            this.rtbExportOver.Name = "rtbExportOver";
            this.rtbExportOver.ReadOnly = true;
            this.rtbExportOver.Size = new System.Drawing.Size(530, 336);
            this.rtbExportOver.TabIndex = 1;
            this.rtbExportOver.Text = resources.GetString("rtbExportOver.Text");
            // 
            // btnExpOverLoad
            // 
            this.btnExpOverLoad.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnExpOverLoad.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnExpOverLoad.FlatAppearance.BorderSize = 3;
            this.btnExpOverLoad.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExpOverLoad.Location = new System.Drawing.Point(539, 98);
            this.btnExpOverLoad.Name = "btnExpOverLoad";
            this.btnExpOverLoad.Size = new System.Drawing.Size(260, 65);
            this.btnExpOverLoad.TabIndex = 0;
            this.btnExpOverLoad.Text = "Export Overload Info(Excel)";
            this.btnExpOverLoad.UseVisualStyleBackColor = true;
            this.btnExpOverLoad.Click += new System.EventHandler(this.btnExpOverLoad_Click);
            this.btnExpOverLoad.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnUnblockWrench
            // 
            this.btnUnblockWrench.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnUnblockWrench.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnUnblockWrench.FlatAppearance.BorderSize = 3;
            this.btnUnblockWrench.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUnblockWrench.Location = new System.Drawing.Point(539, 3);
            this.btnUnblockWrench.Name = "btnUnblockWrench";
            this.btnUnblockWrench.Size = new System.Drawing.Size(260, 60);
            this.btnUnblockWrench.TabIndex = 0;
            this.btnUnblockWrench.Text = "Unblock Wrench\r\n(restart the device)";
            this.btnUnblockWrench.UseVisualStyleBackColor = true;
            this.btnUnblockWrench.Click += new System.EventHandler(this.btnUnblockWrench_Click);
            this.btnUnblockWrench.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // rtbUnlock
            // 
            this.rtbUnlock.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbUnlock.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbUnlock.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.rtbUnlock.Location = new System.Drawing.Point(3, 3);
            this.rtbUnlock.Name = "rtbUnlock";
            this.rtbUnlock.ReadOnly = true;
            this.rtbUnlock.Size = new System.Drawing.Size(530, 89);
            this.rtbUnlock.TabIndex = 1;
            this.rtbUnlock.Text = "\"Unblock Wrench\" button is used only to unblock the wrench, it should not erase any info of the device.";
            // 
            // tabRecal
            // 
            this.tabRecal.Controls.Add(this.tableLayoutPanel1);
            this.tabRecal.Location = new System.Drawing.Point(4, 36);
            this.tabRecal.Name = "tabRecal";
            this.tabRecal.Padding = new System.Windows.Forms.Padding(3);
            this.tabRecal.Size = new System.Drawing.Size(808, 443);
            this.tabRecal.TabIndex = 1;
            this.tabRecal.Text = "Recalibration";
            this.tabRecal.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.rtbRecaliDetail, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnResetCal, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.rtbRecaliDesc, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lbCalDate, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dpCalDate, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.btnSetCalDate, 2, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(802, 437);
            this.tableLayoutPanel1.TabIndex = 97;
            // 
            // rtbRecaliDetail
            // 
            this.rtbRecaliDetail.BackColor = System.Drawing.SystemColors.Control;
            this.rtbRecaliDetail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tableLayoutPanel1.SetColumnSpan(this.rtbRecaliDetail, 2);
            this.rtbRecaliDetail.Dock = System.Windows.Forms.DockStyle.Top;
            this.rtbRecaliDetail.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.rtbRecaliDetail.Location = new System.Drawing.Point(3, 134);
            this.rtbRecaliDetail.Name = "rtbRecaliDetail";
            this.rtbRecaliDetail.ReadOnly = true;
            this.rtbRecaliDetail.Size = new System.Drawing.Size(526, 199);
            this.rtbRecaliDetail.TabIndex = 1;
            this.rtbRecaliDetail.Text = resources.GetString("rtbRecaliDetail.Text");
            // 
            // btnResetCal
            // 
            this.btnResetCal.AutoEllipsis = true;
            this.btnResetCal.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnResetCal.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnResetCal.FlatAppearance.BorderSize = 3;
            this.btnResetCal.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnResetCal.Location = new System.Drawing.Point(535, 134);
            this.btnResetCal.Name = "btnResetCal";
            this.btnResetCal.Size = new System.Drawing.Size(264, 57);
            this.btnResetCal.TabIndex = 0;
            this.btnResetCal.Text = "Reset Calibration";
            this.btnResetCal.UseVisualStyleBackColor = true;
            this.btnResetCal.Click += new System.EventHandler(this.btnResetCal_Click);
            this.btnResetCal.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // rtbRecaliDesc
            // 
            this.rtbRecaliDesc.BackColor = System.Drawing.SystemColors.Control;
            this.rtbRecaliDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tableLayoutPanel1.SetColumnSpan(this.rtbRecaliDesc, 2);
            this.rtbRecaliDesc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbRecaliDesc.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.rtbRecaliDesc.Location = new System.Drawing.Point(3, 3);
            this.rtbRecaliDesc.Name = "rtbRecaliDesc";
            this.rtbRecaliDesc.ReadOnly = true;
            this.rtbRecaliDesc.Size = new System.Drawing.Size(526, 125);
            this.rtbRecaliDesc.TabIndex = 1;
            this.rtbRecaliDesc.Text = "When the recalibration shows that the wrench is still accurate, \nIt is not necessary to do a Readjustment, just to clear the Overload Info Log.";
            // 
            // lbCalDate
            // 
            this.lbCalDate.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lbCalDate.AutoSize = true;
            this.lbCalDate.Location = new System.Drawing.Point(138, 383);
            this.lbCalDate.Name = "lbCalDate";
            this.lbCalDate.Size = new System.Drawing.Size(125, 19);
            this.lbCalDate.TabIndex = 2;
            this.lbCalDate.Text = "Calibration Date:";
            this.lbCalDate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dpCalDate
            // 
            this.dpCalDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.dpCalDate.CustomFormat = "dd.MM.yyyy";
            this.dpCalDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dpCalDate.Location = new System.Drawing.Point(326, 380);
            this.dpCalDate.Margin = new System.Windows.Forms.Padding(60, 3, 60, 3);
            this.dpCalDate.Name = "dpCalDate";
            this.dpCalDate.Size = new System.Drawing.Size(146, 26);
            this.dpCalDate.TabIndex = 3;
            // 
            // btnSetCalDate
            // 
            this.btnSetCalDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetCalDate.Location = new System.Drawing.Point(535, 367);
            this.btnSetCalDate.Name = "btnSetCalDate";
            this.btnSetCalDate.Size = new System.Drawing.Size(264, 52);
            this.btnSetCalDate.TabIndex = 4;
            this.btnSetCalDate.Text = "Set Date";
            this.btnSetCalDate.UseVisualStyleBackColor = true;
            this.btnSetCalDate.Click += new System.EventHandler(this.btnSetCalDate_Click);
            // 
            // tabReadj
            // 
            this.tabReadj.Controls.Add(this.panel1);
            this.tabReadj.Location = new System.Drawing.Point(4, 36);
            this.tabReadj.Name = "tabReadj";
            this.tabReadj.Padding = new System.Windows.Forms.Padding(3);
            this.tabReadj.Size = new System.Drawing.Size(808, 443);
            this.tabReadj.TabIndex = 2;
            this.tabReadj.Text = "Readjustment";
            this.tabReadj.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(802, 437);
            this.panel1.TabIndex = 5;
            // 
            // tabControl1
            // 
            this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Left;
            this.tabControl1.Controls.Add(this.tabAngle);
            this.tabControl1.Controls.Add(this.tabTorque);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.HotTrack = true;
            this.tabControl1.ItemSize = new System.Drawing.Size(1, 0);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(5);
            this.tabControl1.Multiline = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Drawing.Point(3, 3);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(800, 435);
            this.tabControl1.TabIndex = 0;
            // 
            // tabAngle
            // 
            this.tabAngle.BackColor = System.Drawing.Color.White;
            this.tabAngle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabAngle.Controls.Add(this.tlpAngle);
            this.tabAngle.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.tabAngle.Location = new System.Drawing.Point(28, 4);
            this.tabAngle.Margin = new System.Windows.Forms.Padding(4);
            this.tabAngle.Name = "tabAngle";
            this.tabAngle.Padding = new System.Windows.Forms.Padding(4);
            this.tabAngle.Size = new System.Drawing.Size(768, 427);
            this.tabAngle.TabIndex = 1;
            this.tabAngle.Text = "Angle";
            // 
            // tlpAngle
            // 
            this.tlpAngle.ColumnCount = 5;
            this.tlpAngle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tlpAngle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tlpAngle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tlpAngle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tlpAngle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAngle.Controls.Add(this.label4, 0, 0);
            this.tlpAngle.Controls.Add(this.nudAnglePoints, 1, 0);
            this.tlpAngle.Controls.Add(this.btnDefAngleK, 2, 0);
            this.tlpAngle.Controls.Add(this.btnAngleFixP, 3, 0);
            this.tlpAngle.Controls.Add(this.btnReTorqueDone, 3, 7);
            this.tlpAngle.Controls.Add(this.btnWriteAngleK, 3, 4);
            this.tlpAngle.Controls.Add(this.btnCaliAngle, 3, 1);
            this.tlpAngle.Controls.Add(this.dgvAngle, 0, 1);
            this.tlpAngle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpAngle.Location = new System.Drawing.Point(4, 4);
            this.tlpAngle.Name = "tlpAngle";
            this.tlpAngle.RowCount = 11;
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44F));
            this.tlpAngle.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpAngle.Size = new System.Drawing.Size(758, 417);
            this.tlpAngle.TabIndex = 13;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(3, 20);
            this.label4.Name = "label4";
            this.label4.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label4.Size = new System.Drawing.Size(129, 19);
            this.label4.TabIndex = 8;
            this.label4.Text = "Number Of Tests:";
            // 
            // nudAnglePoints
            // 
            this.nudAnglePoints.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.nudAnglePoints.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.nudAnglePoints.Location = new System.Drawing.Point(183, 17);
            this.nudAnglePoints.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudAnglePoints.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.nudAnglePoints.Name = "nudAnglePoints";
            this.nudAnglePoints.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.nudAnglePoints.Size = new System.Drawing.Size(80, 26);
            this.nudAnglePoints.TabIndex = 6;
            this.nudAnglePoints.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudAnglePoints.Value = new decimal(new int[] { 5, 0, 0, 0 });
            this.nudAnglePoints.ValueChanged += new System.EventHandler(this.nudAnglePoints_ValueChanged);
            // 
            // btnDefAngleK
            // 
            this.btnDefAngleK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDefAngleK.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnDefAngleK.FlatAppearance.BorderSize = 3;
            this.btnDefAngleK.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnDefAngleK.Location = new System.Drawing.Point(363, 3);
            this.btnDefAngleK.Name = "btnDefAngleK";
            this.btnDefAngleK.Size = new System.Drawing.Size(174, 54);
            this.btnDefAngleK.TabIndex = 10;
            this.btnDefAngleK.Text = "Write Default Angle Parameter";
            this.btnDefAngleK.UseVisualStyleBackColor = true;
            this.btnDefAngleK.Click += new System.EventHandler(this.btnDefAngleK_Click);
            this.btnDefAngleK.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnAngleFixP
            // 
            this.btnAngleFixP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnAngleFixP.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnAngleFixP.FlatAppearance.BorderSize = 3;
            this.btnAngleFixP.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnAngleFixP.Location = new System.Drawing.Point(543, 3);
            this.btnAngleFixP.Name = "btnAngleFixP";
            this.btnAngleFixP.Size = new System.Drawing.Size(194, 54);
            this.btnAngleFixP.TabIndex = 10;
            this.btnAngleFixP.Text = "Enable Angle\r\nDecimal Point";
            this.btnAngleFixP.UseVisualStyleBackColor = true;
            this.btnAngleFixP.Click += new System.EventHandler(this.btnAngleFixP_Click);
            this.btnAngleFixP.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnReTorqueDone
            // 
            this.btnReTorqueDone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnReTorqueDone.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnReTorqueDone.Location = new System.Drawing.Point(543, 327);
            this.btnReTorqueDone.Name = "btnReTorqueDone";
            this.btnReTorqueDone.Size = new System.Drawing.Size(194, 38);
            this.btnReTorqueDone.TabIndex = 12;
            this.btnReTorqueDone.Text = "Readjustment Done";
            this.btnReTorqueDone.UseVisualStyleBackColor = true;
            this.btnReTorqueDone.Click += new System.EventHandler(this.btnDone_Click);
            this.btnReTorqueDone.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnWriteAngleK
            // 
            this.btnWriteAngleK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnWriteAngleK.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnWriteAngleK.FlatAppearance.BorderSize = 3;
            this.btnWriteAngleK.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnWriteAngleK.Location = new System.Drawing.Point(543, 195);
            this.btnWriteAngleK.Name = "btnWriteAngleK";
            this.btnWriteAngleK.Size = new System.Drawing.Size(194, 38);
            this.btnWriteAngleK.TabIndex = 9;
            this.btnWriteAngleK.Text = "Write Parameter";
            this.btnWriteAngleK.UseVisualStyleBackColor = true;
            this.btnWriteAngleK.Click += new System.EventHandler(this.btnWriteAngleK_Click);
            this.btnWriteAngleK.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnCaliAngle
            // 
            this.btnCaliAngle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnCaliAngle.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnCaliAngle.Location = new System.Drawing.Point(543, 63);
            this.btnCaliAngle.Name = "btnCaliAngle";
            this.btnCaliAngle.Size = new System.Drawing.Size(194, 38);
            this.btnCaliAngle.TabIndex = 10;
            this.btnCaliAngle.Text = "Calculate";
            this.btnCaliAngle.UseVisualStyleBackColor = true;
            this.btnCaliAngle.Click += new System.EventHandler(this.btnCaliAngle_Click);
            this.btnCaliAngle.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // dgvAngle
            // 
            this.dgvAngle.AllowUserToAddRows = false;
            this.dgvAngle.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.NullValue = "0";
            this.dgvAngle.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvAngle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvAngle.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tlpAngle.SetColumnSpan(this.dgvAngle, 3);
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.NullValue = "0";
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvAngle.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvAngle.Location = new System.Drawing.Point(3, 63);
            this.dgvAngle.MultiSelect = false;
            this.dgvAngle.Name = "dgvAngle";
            this.dgvAngle.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.dgvAngle.RowHeadersVisible = false;
            this.dgvAngle.RowHeadersWidth = 51;
            this.tlpAngle.SetRowSpan(this.dgvAngle, 7);
            this.dgvAngle.RowTemplate.Height = 27;
            this.dgvAngle.Size = new System.Drawing.Size(534, 302);
            this.dgvAngle.TabIndex = 7;
            this.dgvAngle.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvAngle_CellValidating);
            // 
            // tabTorque
            // 
            this.tabTorque.BackColor = System.Drawing.Color.White;
            this.tabTorque.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabTorque.Controls.Add(this.tableLayoutPanel2);
            this.tabTorque.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            this.tabTorque.Location = new System.Drawing.Point(22, 4);
            this.tabTorque.Margin = new System.Windows.Forms.Padding(4);
            this.tabTorque.Name = "tabTorque";
            this.tabTorque.Padding = new System.Windows.Forms.Padding(4);
            this.tabTorque.Size = new System.Drawing.Size(774, 427);
            this.tabTorque.TabIndex = 0;
            this.tabTorque.Text = "Torque";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 5;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.cmbDirection, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.nudTorqPoints, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.dgvTorque, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.btnDone, 3, 9);
            this.tableLayoutPanel2.Controls.Add(this.btnWriteTorque, 3, 5);
            this.tableLayoutPanel2.Controls.Add(this.btnCalTorque, 3, 2);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 11;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 36F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(764, 417);
            this.tableLayoutPanel2.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.label2.Location = new System.Drawing.Point(101, 8);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label2.Size = new System.Drawing.Size(76, 19);
            this.label2.TabIndex = 2;
            this.label2.Text = "Direction:";
            // 
            // cmbDirection
            // 
            this.cmbDirection.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cmbDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDirection.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.cmbDirection.FormattingEnabled = true;
            this.cmbDirection.Items.AddRange(new object[] {
            "Clockwise",
            "Counter Clockwise"});
            this.cmbDirection.Location = new System.Drawing.Point(183, 4);
            this.cmbDirection.Name = "cmbDirection";
            this.cmbDirection.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.cmbDirection.Size = new System.Drawing.Size(152, 27);
            this.cmbDirection.TabIndex = 3;
            this.cmbDirection.SelectedIndexChanged += new System.EventHandler(this.cmbDirection_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(48, 44);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label1.Size = new System.Drawing.Size(129, 19);
            this.label1.TabIndex = 2;
            this.label1.Text = "Number Of Tests:";
            // 
            // nudTorqPoints
            // 
            this.nudTorqPoints.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.nudTorqPoints.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.nudTorqPoints.Location = new System.Drawing.Point(183, 41);
            this.nudTorqPoints.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudTorqPoints.Minimum = new decimal(new int[] { 3, 0, 0, 0 });
            this.nudTorqPoints.Name = "nudTorqPoints";
            this.nudTorqPoints.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.nudTorqPoints.Size = new System.Drawing.Size(152, 26);
            this.nudTorqPoints.TabIndex = 0;
            this.nudTorqPoints.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudTorqPoints.Value = new decimal(new int[] { 3, 0, 0, 0 });
            this.nudTorqPoints.ValueChanged += new System.EventHandler(this.nudTorqPoints_ValueChanged);
            // 
            // dgvTorque
            // 
            this.dgvTorque.AllowUserToAddRows = false;
            this.dgvTorque.AllowUserToDeleteRows = false;
            dataGridViewCellStyle3.NullValue = "0";
            this.dgvTorque.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvTorque.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvTorque.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel2.SetColumnSpan(this.dgvTorque, 3);
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.NullValue = "0";
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvTorque.DefaultCellStyle = dataGridViewCellStyle4;
            this.dgvTorque.Location = new System.Drawing.Point(3, 75);
            this.dgvTorque.MultiSelect = false;
            this.dgvTorque.Name = "dgvTorque";
            this.dgvTorque.RightToLeft = System.Windows.Forms.RightToLeft.No;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle5.NullValue = "0";
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvTorque.RowHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.dgvTorque.RowHeadersVisible = false;
            this.dgvTorque.RowHeadersWidth = 51;
            dataGridViewCellStyle6.NullValue = "0";
            this.dgvTorque.RowsDefaultCellStyle = dataGridViewCellStyle6;
            this.tableLayoutPanel2.SetRowSpan(this.dgvTorque, 8);
            this.dgvTorque.RowTemplate.Height = 27;
            this.dgvTorque.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvTorque.ShowEditingIcon = false;
            this.dgvTorque.Size = new System.Drawing.Size(534, 282);
            this.dgvTorque.TabIndex = 1;
            this.dgvTorque.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvTorque_CellBeginEdit);
            this.dgvTorque.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvTorque_CellValidating);
            // 
            // btnDone
            // 
            this.btnDone.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnDone.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnDone.Location = new System.Drawing.Point(543, 327);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(194, 30);
            this.btnDone.TabIndex = 11;
            this.btnDone.Text = "Readjustment Done";
            this.btnDone.UseVisualStyleBackColor = true;
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            this.btnDone.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnWriteTorque
            // 
            this.btnWriteTorque.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnWriteTorque.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnWriteTorque.FlatAppearance.BorderSize = 3;
            this.btnWriteTorque.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnWriteTorque.Location = new System.Drawing.Point(543, 183);
            this.btnWriteTorque.Name = "btnWriteTorque";
            this.btnWriteTorque.Size = new System.Drawing.Size(194, 30);
            this.btnWriteTorque.TabIndex = 4;
            this.btnWriteTorque.Text = "Write Parameter";
            this.btnWriteTorque.UseVisualStyleBackColor = true;
            this.btnWriteTorque.Click += new System.EventHandler(this.btnWriteTorque_Click);
            this.btnWriteTorque.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // btnCalTorque
            // 
            this.btnCalTorque.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnCalTorque.FlatAppearance.BorderColor = System.Drawing.Color.Blue;
            this.btnCalTorque.FlatAppearance.BorderSize = 3;
            this.btnCalTorque.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.btnCalTorque.Location = new System.Drawing.Point(543, 75);
            this.btnCalTorque.Name = "btnCalTorque";
            this.btnCalTorque.Size = new System.Drawing.Size(194, 30);
            this.btnCalTorque.TabIndex = 4;
            this.btnCalTorque.Text = "Calculate";
            this.btnCalTorque.UseVisualStyleBackColor = true;
            this.btnCalTorque.Click += new System.EventHandler(this.btnCalTorque_Click);
            this.btnCalTorque.Paint += new System.Windows.Forms.PaintEventHandler(this.btnPaint);
            // 
            // imgWrenches
            // 
            this.imgWrenches.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgWrenches.ImageSize = new System.Drawing.Size(16, 16);
            this.imgWrenches.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // fCAL2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(818, 682);
            this.Controls.Add(this.spRoot);
            this.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "fCAL2";
            this.ShowIcon = false;
            this.Text = "HOFFMANN CALIBRATION AND ADJUSTMENT SW v2.34";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fCAL2_FormClosing);
            this.Load += new System.EventHandler(this.fCAL2_Load);
            this.spRoot.Panel1.ResumeLayout(false);
            this.spRoot.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spRoot)).EndInit();
            this.spRoot.ResumeLayout(false);
            this.pnlWrench.ResumeLayout(false);
            this.tlpDevice.ResumeLayout(false);
            this.tlpDevice.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWrench)).EndInit();
            this.tlpSwitch.ResumeLayout(false);
            this.tlpSwitch.PerformLayout();
            this.tabRoot.ResumeLayout(false);
            this.tabOverLoad.ResumeLayout(false);
            this.tlpOverLoad.ResumeLayout(false);
            this.tabRecal.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tabReadj.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabAngle.ResumeLayout(false);
            this.tlpAngle.ResumeLayout(false);
            this.tlpAngle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudAnglePoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAngle)).EndInit();
            this.tabTorque.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTorqPoints)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTorque)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer spRoot;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabTorque;
        private System.Windows.Forms.Button btnWriteTorque;
        private System.Windows.Forms.Button btnCalTorque;
        private System.Windows.Forms.ComboBox cmbDirection;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView dgvTorque;
        private System.Windows.Forms.NumericUpDown nudTorqPoints;
        private System.Windows.Forms.TabPage tabAngle;
        private System.Windows.Forms.Button btnWriteAngleK;
        private System.Windows.Forms.Button btnCaliAngle;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.DataGridView dgvAngle;
        private System.Windows.Forms.NumericUpDown nudAnglePoints;
        private System.Windows.Forms.Panel pnlWrench;
        private System.Windows.Forms.PictureBox pbWrench;
        private System.Windows.Forms.Button btnAngleFixP;
        private System.Windows.Forms.TextBox tbSerial;
        private System.Windows.Forms.Button btnDefAngleK;
        private System.Windows.Forms.TabControl tabRoot;
        private System.Windows.Forms.TabPage tabOverLoad;
        private System.Windows.Forms.TabPage tabRecal;
        private System.Windows.Forms.TabPage tabReadj;
        private System.Windows.Forms.Button btnExpOverLoad;
        private System.Windows.Forms.Button btnUnblockWrench;
        private System.Windows.Forms.RichTextBox rtbExportOver;
        private System.Windows.Forms.RichTextBox rtbRecaliDetail;
        private System.Windows.Forms.Button btnResetCal;
        private System.Windows.Forms.ImageList imgWrenches;
        private System.Windows.Forms.TableLayoutPanel tlpDevice;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Label lbSer;
        private System.Windows.Forms.Label lbWName;
        private System.Windows.Forms.Label lbWStatus;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbNotice;
        private System.Windows.Forms.Button btnDone;
        private System.Windows.Forms.RadioButton rbAngle;
        private System.Windows.Forms.RadioButton rbTorque;
        private System.Windows.Forms.TableLayoutPanel tlpSwitch;
        private System.Windows.Forms.Button btnReTorqueDone;
        private System.Windows.Forms.TableLayoutPanel tlpOverLoad;
        private System.Windows.Forms.RichTextBox rtbUnlock;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.RichTextBox rtbRecaliDesc;
        private System.Windows.Forms.TableLayoutPanel tlpAngle;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Label lbMCounter;
        private System.Windows.Forms.Label lbCalDate;
        private System.Windows.Forms.DateTimePicker dpCalDate;
        private System.Windows.Forms.Button btnSetCalDate;
    }
}
