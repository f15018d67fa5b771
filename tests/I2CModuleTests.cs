/*
 * Runs the I2C open, upload and flash read against the stub library, whose flash is the file named
 * by MODULE_FLASH. xUnit builds a new instance for each test. So the constructor points
 * MODULE_FLASH at the temp flash path before each test, and Dispose closes the adapter and deletes
 * both files after it. Transfers go through Within, so a stalled one fails within thirty seconds.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EtherLoRa_Updating_FW;
using Xunit;

namespace EtherLoRa_Updating_FW.Tests
{
    /// <summary>
    /// The I2C jobs against the I2C side of the module stand-in (stubs/libMPSSE.so, preloaded by
    /// the test command), whose flash is the file MODULE_FLASH names.
    /// </summary>
    public class I2CModuleTests : IDisposable
    {
        private readonly string flashPath = Path.Combine(Path.GetTempPath(), "i2c_test_flash.bin");
        private readonly string savePath = Path.GetTempFileName();
        private readonly Ymodem ymodem = new Ymodem(1, 115200);

        public I2CModuleTests()
        {
            Environment.SetEnvironmentVariable("MODULE_FLASH", flashPath);
        }

        public void Dispose()
        {
            ymodem.I2CClose();
            File.Delete(flashPath);
            File.Delete(savePath);
        }

        // A transfer that hangs fails the test instead of hanging it.
        private static T Within<T>(Func<T> transfer)
        {
            Task<T> task = Task.Run(transfer);
            Assert.True(task.Wait(30000), "the transfer did not end");
            // Result rethrows a transfer's exception wrapped in an AggregateException.
            return task.Result;
        }

        private static byte[] Firmware(int length)
        {
            byte[] firmware = new byte[length];
            // Seeding with the length makes the bytes repeatable for a given size.
            new Random(length).NextBytes(firmware);
            return firmware;
        }

        [Fact]
        public void OpenThenClose()
        {
            ymodem.I2COpen(100000, 0x65);
            Assert.True(ymodem._isI2CConnected);
            ymodem.I2CClose();
            Assert.False(ymodem._isI2CConnected);
        }

        [Fact]
        public void UploadWritesTheFileToTheFlash()
        {
            byte[] firmware = Firmware(3000);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, firmware);
            ymodem.I2COpen(100000, 0x65);

            Assert.True(Within(() => ymodem.YmodemUploadFile_I2C(path)));

            Assert.Equal(firmware, File.ReadAllBytes(flashPath));
            File.Delete(path);
        }

        [Fact]
        public void ReadFlashGivesItsNameSizeAndBytesOverALongerFile()
        {
            byte[] flash = Firmware(1500);
            File.WriteAllBytes(flashPath, flash);
            // The save file starts at 3000 bytes, so an exact 1500-byte match shows the read
            // replaces the file rather than overlaying it.
            File.WriteAllBytes(savePath, Firmware(3000));
            ymodem.I2COpen(100000, 0x65);
            string name = null;
            int size = 0;

            Assert.True(Within(() => ymodem.YmodemDownloadFile_I2C(savePath, out name, out size)));

            // The reported name is the flash file's name without its directory.
            Assert.Equal("i2c_test_flash.bin", name);
            Assert.Equal(1500, size);
            Assert.Equal(flash, File.ReadAllBytes(savePath));
        }

        [Fact]
        public void UploadAndReadAtAnotherAddressFail()
        {
            File.WriteAllBytes(flashPath, Firmware(100));
            // Address 0x66 differs from the 0x65 the passing tests use, so both jobs must report
            // failure.
            ymodem.I2COpen(100000, 0x66);
            string name;
            int size;

            Assert.False(Within(() => ymodem.YmodemUploadFile_I2C(flashPath)));
            Assert.False(ymodem.YmodemDownloadFile_I2C(savePath, out name, out size));
        }
    }
}
