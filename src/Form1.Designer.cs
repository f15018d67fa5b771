namespace EtherLoRa_Updating_FW
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelPort = new System.Windows.Forms.Label();
            this.comboBoxPort = new System.Windows.Forms.ComboBox();
            this.labelBaud = new System.Windows.Forms.Label();
            this.textBoxBaud = new System.Windows.Forms.TextBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonDisconnect = new System.Windows.Forms.Button();
            this.buttonWakeUp = new System.Windows.Forms.Button();
            this.textBoxCommand = new System.Windows.Forms.TextBox();
            this.buttonSend = new System.Windows.Forms.Button();
            this.labelFile = new System.Windows.Forms.Label();
            this.textBoxFile = new System.Windows.Forms.TextBox();
            this.buttonUpload = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.buttonOpenI2C = new System.Windows.Forms.Button();
            this.buttonCloseI2C = new System.Windows.Forms.Button();
            this.buttonUploadI2C = new System.Windows.Forms.Button();
            this.labelSavePath = new System.Windows.Forms.Label();
            this.textBoxSavePath = new System.Windows.Forms.TextBox();
            this.buttonReadFlash = new System.Windows.Forms.Button();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new System.Drawing.Point(12, 15);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(30, 13);
            this.labelPort.TabIndex = 0;
            this.labelPort.Text = "Port";
            // 
            // comboBoxPort
            // 
            this.comboBoxPort.Location = new System.Drawing.Point(48, 12);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new System.Drawing.Size(150, 21);
            this.comboBoxPort.TabIndex = 1;
            this.comboBoxPort.FormattingEnabled = true;
            // 
            // labelBaud
            // 
            this.labelBaud.AutoSize = true;
            this.labelBaud.Location = new System.Drawing.Point(210, 15);
            this.labelBaud.Name = "labelBaud";
            this.labelBaud.Size = new System.Drawing.Size(32, 13);
            this.labelBaud.TabIndex = 2;
            this.labelBaud.Text = "Baud";
            // 
            // textBoxBaud
            // 
            this.textBoxBaud.Location = new System.Drawing.Point(248, 12);
            this.textBoxBaud.Name = "textBoxBaud";
            this.textBoxBaud.Size = new System.Drawing.Size(80, 20);
            this.textBoxBaud.TabIndex = 3;
            this.textBoxBaud.Text = "115200";
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(340, 10);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(90, 23);
            this.buttonConnect.TabIndex = 4;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonDisconnect
            // 
            this.buttonDisconnect.Location = new System.Drawing.Point(436, 10);
            this.buttonDisconnect.Name = "buttonDisconnect";
            this.buttonDisconnect.Size = new System.Drawing.Size(90, 23);
            this.buttonDisconnect.TabIndex = 5;
            this.buttonDisconnect.Text = "Disconnect";
            this.buttonDisconnect.UseVisualStyleBackColor = true;
            this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
            // 
            // buttonWakeUp
            // 
            this.buttonWakeUp.Location = new System.Drawing.Point(12, 42);
            this.buttonWakeUp.Name = "buttonWakeUp";
            this.buttonWakeUp.Size = new System.Drawing.Size(90, 23);
            this.buttonWakeUp.TabIndex = 6;
            this.buttonWakeUp.Text = "Wake Up";
            this.buttonWakeUp.UseVisualStyleBackColor = true;
            this.buttonWakeUp.Click += new System.EventHandler(this.buttonWakeUp_Click);
            // 
            // textBoxCommand
            // 
            this.textBoxCommand.Location = new System.Drawing.Point(108, 44);
            this.textBoxCommand.Name = "textBoxCommand";
            this.textBoxCommand.Size = new System.Drawing.Size(322, 20);
            this.textBoxCommand.TabIndex = 7;
            this.textBoxCommand.Text = "AT";
            // 
            // buttonSend
            // 
            this.buttonSend.Location = new System.Drawing.Point(436, 42);
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(90, 23);
            this.buttonSend.TabIndex = 8;
            this.buttonSend.Text = "Send";
            this.buttonSend.UseVisualStyleBackColor = true;
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
            // 
            // labelFile
            // 
            this.labelFile.AutoSize = true;
            this.labelFile.Location = new System.Drawing.Point(12, 77);
            this.labelFile.Name = "labelFile";
            this.labelFile.Size = new System.Drawing.Size(23, 13);
            this.labelFile.TabIndex = 9;
            this.labelFile.Text = "File";
            // 
            // textBoxFile
            // 
            this.textBoxFile.Location = new System.Drawing.Point(60, 74);
            this.textBoxFile.Name = "textBoxFile";
            this.textBoxFile.Size = new System.Drawing.Size(274, 20);
            this.textBoxFile.TabIndex = 10;
            // 
            // buttonUpload
            // 
            this.buttonUpload.Location = new System.Drawing.Point(340, 72);
            this.buttonUpload.Name = "buttonUpload";
            this.buttonUpload.Size = new System.Drawing.Size(90, 23);
            this.buttonUpload.TabIndex = 11;
            this.buttonUpload.Text = "Upload";
            this.buttonUpload.UseVisualStyleBackColor = true;
            this.buttonUpload.Click += new System.EventHandler(this.buttonUpload_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(436, 72);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(90, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 102);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(514, 20);
            this.progressBar.TabIndex = 13;
            // 
            // buttonOpenI2C
            // 
            this.buttonOpenI2C.Location = new System.Drawing.Point(12, 130);
            this.buttonOpenI2C.Name = "buttonOpenI2C";
            this.buttonOpenI2C.Size = new System.Drawing.Size(90, 23);
            this.buttonOpenI2C.TabIndex = 14;
            this.buttonOpenI2C.Text = "Open I2C";
            this.buttonOpenI2C.UseVisualStyleBackColor = true;
            this.buttonOpenI2C.Click += new System.EventHandler(this.buttonOpenI2C_Click);
            // 
            // buttonCloseI2C
            // 
            this.buttonCloseI2C.Location = new System.Drawing.Point(108, 130);
            this.buttonCloseI2C.Name = "buttonCloseI2C";
            this.buttonCloseI2C.Size = new System.Drawing.Size(90, 23);
            this.buttonCloseI2C.TabIndex = 15;
            this.buttonCloseI2C.Text = "Close I2C";
            this.buttonCloseI2C.UseVisualStyleBackColor = true;
            this.buttonCloseI2C.Click += new System.EventHandler(this.buttonCloseI2C_Click);
            // 
            // buttonUploadI2C
            // 
            this.buttonUploadI2C.Location = new System.Drawing.Point(204, 130);
            this.buttonUploadI2C.Name = "buttonUploadI2C";
            this.buttonUploadI2C.Size = new System.Drawing.Size(90, 23);
            this.buttonUploadI2C.TabIndex = 16;
            this.buttonUploadI2C.Text = "Upload I2C";
            this.buttonUploadI2C.UseVisualStyleBackColor = true;
            this.buttonUploadI2C.Click += new System.EventHandler(this.buttonUploadI2C_Click);
            // 
            // labelSavePath
            // 
            this.labelSavePath.AutoSize = true;
            this.labelSavePath.Location = new System.Drawing.Point(12, 165);
            this.labelSavePath.Name = "labelSavePath";
            this.labelSavePath.Size = new System.Drawing.Size(44, 13);
            this.labelSavePath.TabIndex = 17;
            this.labelSavePath.Text = "Save to";
            // 
            // textBoxSavePath
            // 
            this.textBoxSavePath.Location = new System.Drawing.Point(60, 162);
            this.textBoxSavePath.Name = "textBoxSavePath";
            this.textBoxSavePath.Size = new System.Drawing.Size(370, 20);
            this.textBoxSavePath.TabIndex = 18;
            // 
            // buttonReadFlash
            // 
            this.buttonReadFlash.Location = new System.Drawing.Point(436, 160);
            this.buttonReadFlash.Name = "buttonReadFlash";
            this.buttonReadFlash.Size = new System.Drawing.Size(90, 23);
            this.buttonReadFlash.TabIndex = 19;
            this.buttonReadFlash.Text = "Read Flash";
            this.buttonReadFlash.UseVisualStyleBackColor = true;
            this.buttonReadFlash.Click += new System.EventHandler(this.buttonReadFlash_Click);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Location = new System.Drawing.Point(12, 192);
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.Size = new System.Drawing.Size(514, 250);
            this.textBoxLog.TabIndex = 20;
            this.textBoxLog.Multiline = true;
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(538, 454);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.comboBoxPort);
            this.Controls.Add(this.labelBaud);
            this.Controls.Add(this.textBoxBaud);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.buttonDisconnect);
            this.Controls.Add(this.buttonWakeUp);
            this.Controls.Add(this.textBoxCommand);
            this.Controls.Add(this.buttonSend);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.buttonUpload);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonOpenI2C);
            this.Controls.Add(this.buttonCloseI2C);
            this.Controls.Add(this.buttonUploadI2C);
            this.Controls.Add(this.labelSavePath);
            this.Controls.Add(this.textBoxSavePath);
            this.Controls.Add(this.buttonReadFlash);
            this.Controls.Add(this.textBoxLog);
            this.Name = "Form1";
            this.Text = "EtherLoRa Updating FW";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.ComboBox comboBoxPort;
        private System.Windows.Forms.Label labelBaud;
        private System.Windows.Forms.TextBox textBoxBaud;
        private System.Windows.Forms.Button buttonConnect;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Button buttonWakeUp;
        private System.Windows.Forms.TextBox textBoxCommand;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.TextBox textBoxFile;
        private System.Windows.Forms.Button buttonUpload;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button buttonOpenI2C;
        private System.Windows.Forms.Button buttonCloseI2C;
        private System.Windows.Forms.Button buttonUploadI2C;
        private System.Windows.Forms.Label labelSavePath;
        private System.Windows.Forms.TextBox textBoxSavePath;
        private System.Windows.Forms.Button buttonReadFlash;
        private System.Windows.Forms.TextBox textBoxLog;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
    }
}
