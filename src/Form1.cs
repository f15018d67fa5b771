/*
 * Drives one shared Ymodem object from the window's buttons: serial connect, wake-up and command
 * sending, a serial firmware upload on the BackgroundWorker, and I2C open, close, upload and flash
 * read. Each handler wraps its work in Run, so an exception becomes a log line rather than an
 * unhandled error. The serial upload splits across threads: the click sizes the progress bar and
 * starts the worker, DoWork runs the transfer off the UI thread, and the completion handler logs
 * the outcome or asks the module to cancel. The I2C upload and flash read run directly on the UI
 * thread.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

namespace EtherLoRa_Updating_FW
{
    public partial class Form1 : Form
    {
        private const uint i2cClockRate = 100000; // standard mode
        private const uint i2cSlaveAddress = 0x65;

        /// <summary>
        /// Holds the serial and I2C connection state that every handler reads, so all the buttons
        /// act on one session.
        /// </summary>
        private readonly Ymodem ymodem = new Ymodem(1, 115200);

        public Form1()
        {
            InitializeComponent();
            comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
            if (comboBoxPort.Items.Count > 0)
                comboBoxPort.SelectedIndex = 0;
        }

        /// <summary>
        /// The reverse of Ymodem.ByteArrayToString: two hex digits a byte.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            // Each pair of hex characters makes one byte, so "0A1F" gives {0x0A, 0x1F}. An odd
            // trailing character is dropped, and a non-hex pair throws FormatException.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        private void Log(string text)
        {
            textBoxLog.AppendText(text + Environment.NewLine);
        }

        // Runs a handler's work and puts an exception's message into the log instead of crashing.
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log("Error: " + e.Message);
            }
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // int.Parse throws on a non-numeric baud text, and Run logs it.
                ymodem.SetSerialPort(comboBoxPort.Text, int.Parse(textBoxBaud.Text));
                ymodem.UARTOpen();
                Log(ymodem._isUARTConnected ? "Connected to " + ymodem.comPortName : "Not connected");
            });
        }

        private void buttonDisconnect_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                ymodem.UARTClose();
                Log("Disconnected");
            });
        }

        private void buttonWakeUp_Click(object sender, EventArgs e)
        {
            Run(() => Log(ymodem.wakeUpModule() ? "Module answered" : "Module did not answer"));
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            Run(() => Log(ymodem.EtherLoRaSendCommandUART(textBoxCommand.Text + "\r\n")));
        }

        private void buttonUpload_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                // One progress step per stage and per 1024-byte block: the header, the blocks,
                // and the nine waiting seconds after the transfer.
                long blocks = (new FileInfo(textBoxFile.Text).Length + 1023) / 1024;
                // A 3000-byte file gives (3000 + 1023) / 1024 = 3 blocks and a Maximum of 13, and
                // an empty file gives 0 blocks and a Maximum of 10. FileInfo.Length throws for a
                // missing file, which Run logs before the worker starts.
                progressBar.Maximum = (int)blocks + 10;
                progressBar.Value = 0;
                backgroundWorker.RunWorkerAsync(textBoxFile.Text);
                Log("Upload started");
            });
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            backgroundWorker.CancelAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            e.Result = ymodem.YmodemUploadFile((string)e.Argument, worker);
            // Cancel is set only when the transfer failed while a cancel request was pending, so a
            // transfer that finished despite a late request still counts as done. The completion
            // handler must test Cancelled before reading Result, because Result throws once Cancel
            // is set.
            e.Cancel = !(bool)e.Result && worker.CancellationPending;
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Clamped because setting Value above Maximum throws.
            progressBar.Value = Math.Min(e.ProgressPercentage, progressBar.Maximum);
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Run(() =>
            {
                if (e.Error != null)
                    Log("Error: " + e.Error.Message);
                else if (e.Cancelled)
                    Log(ymodem.YmodemCancelTransfer() ? "Upload cancelled, the module acknowledged" : "Upload cancelled, the module did not acknowledge");
                else
                    Log((bool)e.Result ? "Upload succeeded" : "Upload failed");
            });
        }

        private void buttonOpenI2C_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                ymodem.I2COpen(i2cClockRate, i2cSlaveAddress);
                Log(ymodem._isI2CConnected ? "I2C adapter connected" : "I2C adapter not connected");
            });
        }

        private void buttonCloseI2C_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                ymodem.I2CClose();
                Log("I2C adapter closed");
            });
        }

        private void buttonUploadI2C_Click(object sender, EventArgs e)
        {
            Run(() => Log(ymodem.YmodemUploadFile_I2C(textBoxFile.Text) ? "I2C upload succeeded" : "I2C upload failed"));
        }

        private void buttonReadFlash_Click(object sender, EventArgs e)
        {
            Run(() =>
            {
                string name;
                int size;
                bool ok = ymodem.YmodemDownloadFile_I2C(textBoxSavePath.Text, out name, out size);
                Log((ok ? "Flash read: " : "Flash read failed: ") + "name " + name + ", size " + size);
            });
        }
    }
}
