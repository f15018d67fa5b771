/*
 * Exercises the serial jobs against the serial_module process that SerialModuleFixture starts once
 * for the whole class. The process runs on a linked pty at Port, with MODULE_FLASH pointing at a
 * temp file it uses as flash. Each test opens its own Ymodem on that port, as the window's Connect
 * does, and closes it at the end. Uploads go through a BackgroundWorker set up like the window's.
 * The tests check the returned result, the flash file's bytes, the progress reported, and the
 * module's replies to commands and to a cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EtherLoRa_Updating_FW;
using Xunit;

namespace EtherLoRa_Updating_FW.Tests
{
    /// <summary>
    /// Starts the serial side of the module stand-in (stubs/serial_module) on a linked pty for the
    /// tests of the serial jobs, and ends it after them.
    /// </summary>
    public class SerialModuleFixture : IDisposable
    {
        public const string Port = "/dev/ttyUSBymodemtest";
        public readonly string FlashPath = Path.GetTempFileName();
        private readonly Process module;

        public SerialModuleFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until it finds one that holds stubs. TrimEnd
            // is needed because BaseDirectory ends in a separator, and GetDirectoryName would
            // otherwise just strip it and return the same folder.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, "stubs", "serial_module"), Port) { UseShellExecute = false };
            start.EnvironmentVariables["MODULE_FLASH"] = FlashPath;
            module = Process.Start(start);
            // Waits up to five seconds for the module to create the port link before any test
            // opens it.
            SpinWait.SpinUntil(() => File.Exists(Port), 5000);
        }

        public void Dispose()
        {
            module.Kill();
            module.WaitForExit();
            File.Delete(Port);
            File.Delete(FlashPath);
        }
    }

    public class SerialModuleTests : IClassFixture<SerialModuleFixture>
    {
        private readonly SerialModuleFixture module;

        public SerialModuleTests(SerialModuleFixture module)
        {
            this.module = module;
        }

        // As the window's Connect does it.
        private static Ymodem Connect()
        {
            Ymodem ymodem = new Ymodem(1, 115200);
            ymodem.SetSerialPort(SerialModuleFixture.Port, 115200);
            ymodem.UARTOpen();
            return ymodem;
        }

        // As the window's Upload does it: a BackgroundWorker that reports progress and supports
        // cancellation.
        private static bool Upload(Ymodem ymodem, string path, bool cancelFirst, List<int> progress)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Reports may be raised on a thread other than the test's, so the list is locked both
            // here and where the test reads it.
            worker.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            worker.DoWork += (s, e) =>
            {
                // Cancelling inside DoWork, before the transfer starts, makes the cancel request
                // pending from the transfer's first step.
                if (cancelFirst)
                    worker.CancelAsync();
                e.Result = ymodem.YmodemUploadFile(path, worker);
            };
            bool? result = null;
            // Result is readable here even after a cancel, because this DoWork, unlike the
            // window's, never sets e.Cancel.
            worker.RunWorkerCompleted += (s, e) => result = (bool)e.Result;
            worker.RunWorkerAsync();
            Assert.True(SpinWait.SpinUntil(() => result.HasValue, 60000));
            return result.Value;
        }

        [Fact]
        public void ConnectThenDisconnect()
        {
            Ymodem ymodem = Connect();
            Assert.True(ymodem._isUARTConnected);
            ymodem.UARTClose();
            Assert.False(ymodem._isUARTConnected);
        }

        [Fact]
        public void WakeUpIsAnswered()
        {
            Ymodem ymodem = Connect();
            Assert.True(ymodem.wakeUpModule());
            ymodem.UARTClose();
        }

        [Fact]
        public void AtCommandGetsOkAndAnotherCommandError()
        {
            Ymodem ymodem = Connect();
            Assert.Equal("\nOK", ymodem.EtherLoRaSendCommandUART("AT\r\n"));
            Assert.Equal("\nERROR", ymodem.EtherLoRaSendCommandUART("AT+NOPE\r\n"));
            ymodem.UARTClose();
        }

        [Fact]
        public void UploadWritesTheFileToTheFlash()
        {
            byte[] firmware = new byte[3000];
            new Random(1).NextBytes(firmware);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, firmware);
            Ymodem ymodem = Connect();
            List<int> progress = new List<int>();

            Assert.True(Upload(ymodem, path, false, progress));
            ymodem.UARTClose();

            Assert.Equal(firmware, File.ReadAllBytes(module.FlashPath));
            // the window's progress bar runs to blocks + 10
            Assert.True(SpinWait.SpinUntil(() => { lock (progress) return progress.Max() == 3 + 10; }, 2000));
            File.Delete(path);
        }

        [Fact]
        public void CancelIsAcknowledgedAndACancelledUploadFails()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[100]);
            Ymodem ymodem = Connect();

            Assert.False(Upload(ymodem, path, true, new List<int>()));
            // Sent after the failed upload, as the window's completion handler does for a
            // cancelled one.
            Assert.True(ymodem.YmodemCancelTransfer());
            ymodem.UARTClose();
            File.Delete(path);
        }
    }
}
