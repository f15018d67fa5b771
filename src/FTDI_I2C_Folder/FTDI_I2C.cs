/*
 * Wraps four libMPSSE I2C entry points behind one channel handle. Init opens and configures a
 * channel and records whether both steps returned 0. I2Cwrite and I2Cread pass their arguments
 * through with that handle, and close releases it. The connected flag only records the last Init
 * or close; the read and write calls do not consult it, so Init must succeed before they reach a
 * live channel.
 */
using System;
using System.Runtime.InteropServices;

namespace EtherLoRa_Updating_FW.FTDI_I2C_Folder
{
    /// <summary>
    /// Thin wrapper over FTDI's libMPSSE-I2C. Every call returns the library's FT_STATUS,
    /// where 0 is FT_OK.
    /// </summary>
    public class FTDI_I2C
    {
        private const string libMPSSE = "libMPSSE";

        /// <summary>
        /// Sequential layout keeps the three fields in their declared order, so the struct marshals
        /// field by field to the native config passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ChannelConfig
        {
            public uint ClockRate;
            public byte LatencyTimer;
            public uint Options;
        }

        [DllImport(libMPSSE)]
        private static extern uint I2C_OpenChannel(uint index, out IntPtr handle);

        [DllImport(libMPSSE)]
        private static extern uint I2C_InitChannel(IntPtr handle, ref ChannelConfig config);

        [DllImport(libMPSSE)]
        private static extern uint I2C_CloseChannel(IntPtr handle);

        [DllImport(libMPSSE)]
        private static extern uint I2C_DeviceWrite(IntPtr handle, uint deviceAddress, uint sizeToTransfer, byte[] buffer, ref uint sizeTransfered, uint options);

        [DllImport(libMPSSE)]
        private static extern uint I2C_DeviceRead(IntPtr handle, uint deviceAddress, uint sizeToTransfer, byte[] buffer, ref uint sizeTransfered, uint options);

        private IntPtr handle = IntPtr.Zero;
        private bool connected = false;

        public uint Init(uint index, uint clockRate)
        {
            connected = false;
            // A failed open returns its status at once, leaving connected false and skipping the
            // channel setup.
            uint status = I2C_OpenChannel(index, out handle);
            if (status != 0)
                return status;
            ChannelConfig config = new ChannelConfig { ClockRate = clockRate, LatencyTimer = 1, Options = 0 };
            status = I2C_InitChannel(handle, ref config);
            // connected turns true only when the open and the setup both return 0.
            connected = status == 0;
            return status;
        }

        public bool isConnected()
        {
            return connected;
        }

        public uint close()
        {
            connected = false;
            uint status = I2C_CloseChannel(handle);
            handle = IntPtr.Zero;
            return status;
        }

        public uint I2Cwrite(uint deviceAddress, uint sizeToTransfer, byte[] buffer, ref uint sizeTransfered, uint options)
        {
            return I2C_DeviceWrite(handle, deviceAddress, sizeToTransfer, buffer, ref sizeTransfered, options);
        }

        public uint I2Cread(uint deviceAddress, uint sizeToTransfer, byte[] buffer, ref uint sizeTransfered, uint options)
        {
            return I2C_DeviceRead(handle, deviceAddress, sizeToTransfer, buffer, ref sizeTransfered, options);
        }
    }
}
