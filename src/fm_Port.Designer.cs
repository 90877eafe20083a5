namespace PmtAgentUtility
{
    partial class fm_Port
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.cb_port = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txt_Timeout = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cb_speed = new System.Windows.Forms.ComboBox();
            this.bt_ConfigNo = new System.Windows.Forms.Button();
            this.bt_ConfigOk = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cb_port
            // 
            this.cb_port.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_port.FormattingEnabled = true;
            this.cb_port.Location = new System.Drawing.Point(13, 34);
            this.cb_port.Name = "cb_port";
            this.cb_port.Size = new System.Drawing.Size(130, 21);
            this.cb_port.Sorted = true;
            this.cb_port.TabIndex = 4;
            this.cb_port.Validating += new System.ComponentModel.CancelEventHandler(this.cb_port_Validating);
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.txt_Timeout);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cb_speed);
            this.groupBox1.Controls.Add(this.cb_port);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.groupBox1.Location = new System.Drawing.Point(6, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 72);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "ККМ";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(234, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "Таймаут";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(301, 37);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(21, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "мс";
            // 
            // txt_Timeout
            // 
            this.txt_Timeout.Location = new System.Drawing.Point(237, 34);
            this.txt_Timeout.MaxLength = 6;
            this.txt_Timeout.Name = "txt_Timeout";
            this.txt_Timeout.Size = new System.Drawing.Size(58, 20);
            this.txt_Timeout.TabIndex = 6;
            this.txt_Timeout.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txt_Timeout.Validating += new System.ComponentModel.CancelEventHandler(this.txt_Timeout_Validating);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(146, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Скорость";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Порт";
            // 
            // cb_speed
            // 
            this.cb_speed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_speed.FormattingEnabled = true;
            this.cb_speed.Items.AddRange(new object[] {
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.cb_speed.Location = new System.Drawing.Point(149, 34);
            this.cb_speed.Name = "cb_speed";
            this.cb_speed.Size = new System.Drawing.Size(73, 21);
            this.cb_speed.TabIndex = 5;
            this.cb_speed.Validating += new System.ComponentModel.CancelEventHandler(this.cb_speed_Validating);
            // 
            // bt_ConfigNo
            // 
            this.bt_ConfigNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_ConfigNo.CausesValidation = false;
            this.bt_ConfigNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bt_ConfigNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.bt_ConfigNo.Location = new System.Drawing.Point(255, 97);
            this.bt_ConfigNo.Name = "bt_ConfigNo";
            this.bt_ConfigNo.Size = new System.Drawing.Size(75, 23);
            this.bt_ConfigNo.TabIndex = 3;
            this.bt_ConfigNo.Text = "Отмена";
            this.bt_ConfigNo.UseVisualStyleBackColor = true;
            this.bt_ConfigNo.Click += new System.EventHandler(this.Bt_ConfigNo_Click);
            // 
            // bt_ConfigOk
            // 
            this.bt_ConfigOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bt_ConfigOk.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt_ConfigOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bt_ConfigOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.bt_ConfigOk.Location = new System.Drawing.Point(174, 97);
            this.bt_ConfigOk.Name = "bt_ConfigOk";
            this.bt_ConfigOk.Size = new System.Drawing.Size(75, 23);
            this.bt_ConfigOk.TabIndex = 2;
            this.bt_ConfigOk.Text = "ОК";
            this.bt_ConfigOk.UseVisualStyleBackColor = true;
            this.bt_ConfigOk.Click += new System.EventHandler(this.Bt_ConfigOk_Click);
            // 
            // fm_Port
            // 
            this.AcceptButton = this.bt_ConfigOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.CancelButton = this.bt_ConfigNo;
            this.ClientSize = new System.Drawing.Size(342, 132);
            this.Controls.Add(this.bt_ConfigNo);
            this.Controls.Add(this.bt_ConfigOk);
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fm_Port";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки соединения";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Fm_Port_FormClosing);
            this.Load += new System.EventHandler(this.Fm_Port_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button bt_ConfigNo;
        private System.Windows.Forms.Button bt_ConfigOk;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cb_port;
        private System.Windows.Forms.ComboBox cb_speed;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txt_Timeout;
    }
}
