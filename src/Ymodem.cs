/*
 * Moves a file to or from a device using YMODEM-style framing, either over a SerialPort or through
 * the FTDI_I2C adapter, and also exchanges AT-style text commands over the serial line. An upload
 * sends a 128-byte header block with the file name and its decimal size. It then sends 1024-byte
 * blocks, each followed by a CRC-16, then EOT and a zeroed closing block, and it waits for the
 * device's ACK at every step, plus a 'C' after the header. SetSerialPort must build the port, and
 * UARTOpen or wakeUpModule must open it, before any UART call; I2COpen must come before any I2C
 * call. The I2C helpers share instance buffers and byte counters, so each call overwrites what the
 * previous one left.
 */
using EtherLoRa_Updating_FW.FTDI_I2C_Folder;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace EtherLoRa_Updating_FW
{
    public class Ymodem
    {
        /// <summary>
        /// SOH opens a 128-byte block and STX opens a 1024-byte block; either is followed by the
        /// block number, 255 minus that number, the data and two CRC bytes.
        /// </summary>
        public const byte SOH = 0x01;
        public const byte STX = 0x02;
        public const byte EOT = 0x04;
        public const byte ACK = 0x06;
        /// <summary>
        /// The 'C' byte is what uploads wait for after the ACK of the header and, on UART, after
        /// the ACK of EOT.
        /// </summary>
        public const byte C = 0x43;
        public const byte NAK = 0x15;
        /// <summary>
        /// Two CA bytes in a row abort a transfer; every abort path here either sends a pair or
        /// checks for a second CA after the first.
        /// </summary>
        public const byte CA = 0x18;
        /// <summary>
        /// RETRY_NO bounds how often a UART header, block or EOT is resent after a non-ACK reply.
        /// uartCharacterDelay is the pause in ms between command characters, and wakeUpDelay is the
        /// pause after each wake-up attempt. i2cReadTimeout is the millisecond budget of each I2C
        /// polling wait.
        /// </summary>
        public const int RETRY_NO = 5;
        public const int uartCharacterDelay = 2;
        public const int wakeUpDelay = 200;
        public const int i2cReadTimeout = 10000;

        //Code for File download
        public const byte ET_SIGN_0 = 0x55;
        /// <summary>
        /// These bytes form the three-byte command written at the start of YmodemDownloadFile_I2C;
        /// ET_REQ_FW and ET_REQ_UPDATE are not sent anywhere in this class.
        /// </summary>
        public const byte ET_SIGN_1 = 0x11;
        public const byte ET_REQ_FW = 0x7C;
        public const byte ET_REQ_UPDATE = 0x7D;
        public const byte ET_REQ_READ_FLASH = 0x7E;

        /// <summary>
        /// Null until SetSerialPort runs, which the protected constructor skips; comPortName and
        /// UARTClose check for that, and the other UART methods do not.
        /// </summary>
        public SerialPort _serialPort;
        public FTDI_I2C FTDI_I2C_instance = new FTDI_I2C();
        /// <summary>
        /// Set only by a successful UARTOpen and cleared by UARTClose; wakeUpModule can open the
        /// port without touching it.
        /// </summary>
        public bool _isUARTConnected = false;

        /// <summary>
        /// Shared transmit and receive buffers for every I2C helper; 2048 bytes holds the largest
        /// frame built here, 2 + 1024 + 2 = 1028 bytes.
        /// </summary>
        byte[] i2cData = new byte[2048];
        byte[] i2cDataRead = new byte[2048];
        /// <summary>
        /// Byte counts for the current I2C write or read; the Txd and Rxd counts are filled by
        /// FTDI_I2C through ref arguments.
        /// </summary>
        private uint i2cNumBytesToTx;
        private uint i2cNumBytesTxd;
        private uint i2cNumBytesToRx;
        private uint i2cNumBytesRxd;
        /// <summary>
        /// Status of the last FTDI_I2C call; every check in this class treats 0 as success.
        /// </summary>
        private int i2cStatus = 0;
        /// <summary>
        /// Option values passed through to FTDI_I2C reads and writes, except in the download path
        /// and receiveYmodemPacket_I2C, which pass literal options instead.
        /// </summary>
        private uint readOptionI2C = 27;
        private uint writeOptionI2C = 23;
        /// <summary>
        /// Default target address, replaced by the one given to I2COpen once the adapter reports a
        /// connection.
        /// </summary>
        private uint slaveAddressI2C = 0x65;

        public bool _isI2CConnected = false;

        /// <summary>
        /// Start mark and then elapsed milliseconds of the last I2C upload or download, both
        /// measured on _stopWatch, which each of those methods replaces with a new started
        /// Stopwatch.
        /// </summary>
        private long _uploadTime;
        private long _downloadTime;
        private Stopwatch _stopWatch = new Stopwatch();



        /// <summary>
        /// Leaves _serialPort null, so SetSerialPort has to run before any UART method other than
        /// UARTClose.
        /// </summary>
        protected Ymodem()
        {
        }

        public Ymodem(string comPortLabel, int baud)
        {
            SetSerialPort(comPortLabel, baud);
        }

        /// <summary>
        /// Builds the port name from a number, so 3 gives "COM3".
        /// </summary>
        public Ymodem(int comPort, int baud) : this(string.Format("COM{0}", comPort), baud)
        {
        }

        /// <summary>
        /// Gives the configured port name, or an empty string while no port object exists.
        /// </summary>
        public string comPortName
        {
            get
            {
                if (_serialPort == null)
                    return string.Empty;
                return _serialPort.PortName;
            }
        }

        public bool CheckIfSerialPortExist(string portName)
        {
            // The match is an exact, case-sensitive string comparison against the names the system
            // reports.
            string[] portNames = SerialPort.GetPortNames();
            foreach (string port in portNames)
            {
                if (port == portName)
                    return true;
            }
            return false;
        }

        public void SetSerialPort(string portName, int baud)
        {
            // Only configures a new port object with 8 data bits, no parity, one stop bit and RTS
            // and DTR low; opening is left to UARTOpen or wakeUpModule.
            _serialPort = new SerialPort(portName);
            _serialPort.BaudRate = baud;
            _serialPort.PortName = comPortName;
            _serialPort.DataBits = 8;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Parity = Parity.None;
            _serialPort.RtsEnable = false;
            _serialPort.DtrEnable = false;
            // Every blocking ReadByte and ReadTo in the transfer and command code waits up to
            // these 10 s before throwing TimeoutException, except while wakeUpModule lowers it to
            // 2 s.
            _serialPort.ReadTimeout = 10000;
            _serialPort.WriteTimeout = 5000;
        }

        public void UARTOpen()
        {
            // An already open port is left as it is, and _isUARTConnected is not changed.
            if (!_serialPort.IsOpen)
            {
                bool serialPortFound = CheckIfSerialPortExist(_serialPort.PortName);
                if (!serialPortFound)
                {
                    // MessageBox.Show blocks the calling thread until the user dismisses it; the
                    // port stays closed and the flag stays false.
                    System.Windows.Forms.MessageBox.Show(
                   "Could Not Connect to the Device: Currently Selected COM Port not found on Computer.\nVerify that the Device is connected to the Computer.",
                   "Important Note",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Warning,
                              MessageBoxDefaultButton.Button1);
                }
                else
                {
                    //if we have a new serial port, we open it
                    try
                    {
                        _serialPort.Open();
                    }
                    catch (Exception e)
                    {
                        System.Windows.Forms.MessageBox.Show(
                   "Could Not Connect to the Device: " + e.Message + "\nPlease Check Device Configuration.",
                   "Important Note",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Warning,
                              MessageBoxDefaultButton.Button1);
                        // Returning here skips the flag, so _isUARTConnected stays false after a
                        // failed open.
                        return;
                    }
                    _isUARTConnected = true;
                }
            }
        }

        public void UARTClose()
        {
            // An instance that never got a port returns at once.
            if (_serialPort == null)
                return;
            _serialPort.Close();
            // Spins until the port reports closed, so the flag is cleared only after Close has
            // taken effect.
            while (_serialPort.IsOpen)
            {
            }
            _isUARTConnected = false;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and an
            // empty array gives an empty string; the capacity is preset to that exact length.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Runs the whole UART upload on the BackgroundWorker's thread and reports progress as a
        /// running count: 0 at start, 1 after the header, one more per data block, then nine more
        /// during a closing nine-second wait, so a 2500-byte file ends at 1 + 3 + 9 = 13. It
        /// returns false on cancel, on a double CA from the device, after RETRY_NO failed sends of
        /// one step, or on a read timeout; the last two cases send a CA pair first. A missing file
        /// throws from the FileStream constructor before any byte is sent.
        /// </summary>
        public bool YmodemUploadFile(string path, BackgroundWorker bgw)
        {
            int packetNumber = 0;
            int invertPacketNumber = 255;
            byte[] data = new byte[1024];
            byte[] CRC = new byte[2];
            uint transferResult = 0;
            byte receiverResult = 0x00;
            int timeoutRetry;
            int bytesRead;
            int percent = 0;
            // The stream is opened just before the try block, whose finally block closes it.
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                // Stale bytes from earlier traffic are dropped so that the first ReadByte sees
                // only the reply to this header.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                bgw.ReportProgress(percent);
                // send initial packet with informations about transfer
                timeoutRetry = 0;
                while (transferResult == 0 && timeoutRetry < RETRY_NO)
                {
                    // if use press cancel button, exit the function                   
                    if (bgw.CancellationPending)
                        return false;
                    // The header is rebuilt on each retry from the same stream length.
                    sendYmodemInitialPacket(SOH,
                                            packetNumber,
                                            invertPacketNumber,
                                            data,
                                            128,
                                            path,
                                            fileStream,
                                            CRC,
                                            2);
                    // A byte that is neither ACK nor CA, or a CA not followed by a second CA,
                    // counts as one failed attempt, and the header is resent.
                    receiverResult = (byte)_serialPort.ReadByte();
                    if (receiverResult == ACK)
                    {
                        // After the ACK the device must also send 'C'; if another byte arrives,
                        // the header is resent without counting a retry.
                        if (_serialPort.ReadByte() == C)
                        {
                            transferResult = 1;
                            Console.WriteLine("First packet is sent");
                        }
                    }
                    else
                    {
                        if (receiverResult == CA)
                        {
                            if (_serialPort.ReadByte() == CA)
                            {
                                Console.WriteLine("Operation abort by other side");
                                return false;
                            }
                        }
                        timeoutRetry++;
                    }
                }
                // The loop ends either with transferResult at 1 or with timeoutRetry at RETRY_NO,
                // so this equality identifies the failure.
                if (timeoutRetry == RETRY_NO)
                {
                    Console.WriteLine("First packet transfer failed. Receive " + receiverResult);
                    // Each Write(string) sends the one-character string built from CA, and the two
                    // together form the abort pair.
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    return false;
                }

                percent++;
                bgw.ReportProgress(percent);

                // send the entire file
                Console.WriteLine("Transfer is commencing");
                do
                {
                    // if use press cancel button, exit the function
                    if (bgw.CancellationPending)
                        return false;
                    // Blocks are taken in file order. A full 1024-byte read keeps the loop going,
                    // a short read is the last block, and a zero read ends the loop without
                    // sending, so a 2048-byte file sends exactly two blocks.
                    bytesRead = fileStream.Read(data, 0, 1024);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    // The last partial block is padded with zeros to 1024 bytes, so 452 bytes read
                    // get 572 zero bytes after them; the header already carried the true length.
                    if (bytesRead != 1024)
                    {
                        for (int i = bytesRead; i < 1024; i++)
                            data[i] = 0;
                    }
                    // Block numbers start at 1 after the header's 0 and wrap from 255 to 0; the
                    // complement is 255 minus the number, so block 1 carries 1 and 254.
                    packetNumber++;
                    if (packetNumber > 255)
                        packetNumber -= 256;
                    Console.WriteLine(packetNumber);
                    invertPacketNumber = 255 - packetNumber;
                    // The CRC is computed once per block and reused for every resend of it.
                    Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    CRC = serialCrc.ComputeChecksumBytes(data, 1024);
                    transferResult = 0;
                    timeoutRetry = 0;
                    while (transferResult == 0 && timeoutRetry < RETRY_NO)
                    {
                        // if use press cancel button, exit the function                   
                        if (bgw.CancellationPending)
                            return false;
                        sendYmodemPacket(STX,
                                         packetNumber,
                                         invertPacketNumber,
                                         data,
                                         1024,
                                         CRC,
                                         2);
                        Console.WriteLine("Wait for a character from module");
                        receiverResult = (byte)_serialPort.ReadByte();
                        Console.WriteLine("Char received: " + receiverResult);
                        // A data block needs only an ACK; no 'C' is read here, unlike after the
                        // header and EOT.
                        if (receiverResult == ACK)
                        {
                            transferResult = 1;
                        }
                        else
                        {
                            if (receiverResult == CA)
                            {
                                // A second CA means the device gave up, which the messages report
                                // as a flash write error.
                                if (_serialPort.ReadByte() == CA)
                                {
                                    Console.WriteLine("An error occurred while writing to Flash memory.");
                                    Console.WriteLine("Abort by other side");
                                    return false;
                                }
                            }
                            timeoutRetry++;
                        }
                    }
                    if (timeoutRetry == RETRY_NO)
                    {
                        Console.WriteLine("Can't complete the transfer. Receive " + receiverResult);
                        _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                        _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                        return false;
                    }
                    percent++;
                    bgw.ReportProgress(percent);
                } while (1024 == bytesRead);
                // Both buffers are cleared before EOT so the ACK and 'C' checks read only the
                // reply to EOT.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                transferResult = 0;
                timeoutRetry = 0;
                // send EOT
                while (transferResult == 0 && timeoutRetry < RETRY_NO)
                {
                    // if use press cancel button, exit the function
                    if (bgw.CancellationPending)
                        return false;
                    // EOT is a single byte that is resent until the device answers ACK followed by
                    // 'C'; as with the header, an ACK with another byte after it resends without
                    // counting a retry.
                    _serialPort.Write(new[] { EOT }, 0, 1);
                    receiverResult = (byte)_serialPort.ReadByte();
                    if (receiverResult == ACK)
                    {
                        if (_serialPort.ReadByte() == C)
                        {
                            transferResult = 1;
                            Console.WriteLine("EOT is sent");
                        }
                    }
                    else
                    {
                        if (receiverResult == CA)
                        {
                            if (_serialPort.ReadByte() == CA)
                            {
                                Console.WriteLine("Operation abort by other side");
                                return false;
                            }
                        }
                        timeoutRetry++;
                    }
                }
                if (timeoutRetry == RETRY_NO)
                {
                    Console.WriteLine("Can't send the EOT packet.Receive " + receiverResult);
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    return false;
                }
                // send closing transfer with empty packet
                packetNumber = 0;
                // The closing block reuses block number 0 with a fresh 1024-byte zero array, of
                // which only the first 128 bytes are sent under SOH.
                invertPacketNumber = 255;
                data = new byte[1024];
                CRC = new byte[2];

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                transferResult = 0;
                timeoutRetry = 0;
                while (transferResult == 0 && timeoutRetry < RETRY_NO)
                {
                    // if use press cancel button, exit the function                   
                    if (bgw.CancellationPending)
                        return false;
                    sendYmodemClosingPacket(SOH,
                                            packetNumber,
                                            invertPacketNumber,
                                            data,
                                            128,
                                            CRC,
                                            2);
                    // Unlike the header and EOT, an ACK alone completes the closing block.
                    receiverResult = (byte)_serialPort.ReadByte();
                    if (receiverResult == ACK)
                    {
                        transferResult = 1;
                    }
                    else
                    {
                        if (receiverResult == CA)
                        {
                            if (_serialPort.ReadByte() == CA)
                            {
                                Console.WriteLine("An error occurred while sending zero packet following the EOT.");
                                Console.WriteLine("Abort by other side");
                                return false;
                            }
                        }
                        timeoutRetry++;
                    }
                }
                if (timeoutRetry == RETRY_NO)
                {
                    Console.WriteLine("Can't complete the transfer. Receive " + receiverResult);
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                    return false;
                }

                // Nine one-second pauses follow the closing ACK, each adding one to the progress
                // count, before success is returned.
                for (int i = 0; i < 9; i++)
                {
                    Thread.Sleep(1000);
                    percent++;
                    bgw.ReportProgress(percent);
                }
            }
            catch (TimeoutException)
            {
                // Any ReadByte that times out lands here, and a CA pair is sent before returning
                // false.
                _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                _serialPort.Write(Encoding.ASCII.GetString(new byte[] { CA }));
                Console.WriteLine("Device  does not answering");
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the cancel and abort returns, so the
                // file handle is released.
                fileStream.Close();
            }
            Console.WriteLine("File transfer is succesful");
            return true;
        }

        /// <summary>
        /// Builds the header payload in data: the file name, a NUL, the stream length as decimal
        /// text, a NUL, then zeros up to dataSize. For "fw.bin" and 5000 bytes, data[0..5] is the
        /// name, data[6] is 0, data[7..10] is "5000", data[11] is 0 and data[12..127] are 0. Each
        /// character is narrowed to its low byte, and the CRC covers only the first dataSize bytes.
        /// </summary>
        private void sendYmodemInitialPacket(byte header,
                                             int packetNumber,
                                             int invertedPacketNumber,
                                            byte[] data,
                                            int dataSize,
                                            string path,
                                            FileStream fileStream,
                                            byte[] CRC,
                                            int crcSize)
        {
            string fileName = Path.GetFileName(path);
            string size = fileStream.Length.ToString();
            int i = 0;
            // The name and size are written without a length check. Their combined length plus two
            // NULs must fit in dataSize for all of it to be sent, and in the 1024-byte array to
            // avoid an IndexOutOfRangeException.
            for (; i < fileName.Length && fileName[i] != 0; ++i)
            {
                data[i] = (byte)fileName[i];
            }
            data[i] = 0;
            int j = 0;
            for (; j < size.Length && size[j] != 0; ++j)
            {
                data[i + 1 + j] = (byte)size[j];
            }
            data[i + 1 + j] = 0;
            for (int k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0;
            }
            Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
            // The result replaces only the local CRC parameter; the caller's CRC array stays as it
            // was.
            CRC = serialCrc.ComputeChecksumBytes(data, dataSize);
            sendYmodemPacket(header,
                            packetNumber,
                            invertedPacketNumber,
                            data,
                            dataSize,
                            CRC,
                            crcSize);
        }

        /// <summary>
        /// Computes the CRC with the overload that takes the array alone, then sends dataSize bytes
        /// of data with it.
        /// </summary>
        private void sendYmodemClosingPacket(byte header,
                                             int packetNumber,
                                             int invertedPacketNumber,
                                             byte[] data,
                                             int dataSize,
                                             byte[] CRC,
                                             int crcSize)
        {
            Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = serialCrc.ComputeChecksumBytes(data);
            sendYmodemPacket(header,
                            packetNumber,
                            invertedPacketNumber,
                            data,
                            dataSize,
                            CRC,
                            crcSize);
        }

        /// <summary>
        /// Writes one frame as five separate Write calls: header, block number, complement,
        /// dataSize data bytes and crcSize CRC bytes. The numbers are cast to byte, so only their
        /// low 8 bits go out, and a 1024-byte block is 1 + 1 + 1 + 1024 + 2 = 1029 bytes.
        /// </summary>
        private void sendYmodemPacket(byte header,
                                      int packetNumber,
                                      int invertedPacketNumber,
                                      byte[] data,
                                      int dataSize,
                                      byte[] CRC,
                                      int crcSize)
        {
            _serialPort.Write(new[] { header }, 0, 1);
            _serialPort.Write(new[] { (byte)packetNumber }, 0, 1);
            _serialPort.Write(new[] { (byte)invertedPacketNumber }, 0, 1);
            _serialPort.Write(data, 0, dataSize);
            _serialPort.Write(CRC, 0, crcSize);
        }

        /// <summary>
        /// Discards both buffers, sends the CA pair and waits for a single ReadByte to return ACK;
        /// any other byte, a timeout or any other exception gives false.
        /// </summary>
        public bool YmodemCancelTransfer()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
            EtherLoRaSendCharUART(CA);
            EtherLoRaSendCharUART(CA);
            try
            {
                if (_serialPort.ReadByte() != ACK)
                {
                    Console.WriteLine("Error: not received ACK to abort");
                    return false;
                }
                Console.WriteLine("OK: received ACK to abort");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //----------------------------- I2C COMMANDS ----------------------------------------------

        public void I2COpen(uint i2cClockRate, uint slaveAddress)
        {
            // Port index 0 is fixed. Whether the adapter connected is judged only by isConnected
            // afterwards, and on failure the flag and address stay as they were.
            FTDI_I2C_instance.Init(0, i2cClockRate);
            if (FTDI_I2C_instance.isConnected())
            {
                _isI2CConnected = true;
                slaveAddressI2C = slaveAddress;
            }
        }

        public void I2CClose()
        {
            // The flag is cleared unconditionally, whatever close did.
            FTDI_I2C_instance.close();
            _isI2CConnected = false;
        }

        private int sendOneByte_I2C(byte Data)
        {
            // Uses the shared i2cData buffer with a count of 1 and retries the write up to 100
            // times, with no pause, until the status is 0. Every caller here ignores the returned
            // status.
            i2cNumBytesToTx = 0;
            i2cData[i2cNumBytesToTx++] = Data;
            int i = 0;
            do
            {
                i2cStatus = (int)FTDI_I2C_instance.I2Cwrite(slaveAddressI2C, i2cNumBytesToTx, i2cData, ref i2cNumBytesTxd, writeOptionI2C);
                i++;
            } while (i2cStatus != 0 && i < 100);

            if (i2cStatus == 0) Console.WriteLine("Send One Byte " + Data + " OK.");
            else Console.WriteLine("Send One Byte ERROR.");

            return i2cStatus;
        }

        private byte readOneByte_I2C()
        {
            // Makes one read attempt of one byte. The status is only logged, and the first buffer
            // byte is returned either way; that byte was preset to 0.
            i2cNumBytesToRx = 0;
            i2cDataRead[i2cNumBytesToRx++] = 0;
            i2cStatus = (int)FTDI_I2C_instance.I2Cread(slaveAddressI2C, i2cNumBytesToRx, i2cDataRead, ref i2cNumBytesRxd, readOptionI2C);
            if (i2cStatus == 0)
            {
                Console.WriteLine("Read One Byte OK : " + i2cDataRead[0]);
            }

            return i2cDataRead[0];
        }

        /// <summary>
        /// Keeps polling until the byte seen is the one expected, for up to i2cReadTimeout
        /// milliseconds; a silent device or another byte then gives false.
        /// </summary>
        private bool readSpecificByte_I2C(byte specificByte)
        {
            // The one-byte read is repeated with no pause between attempts, so a single wait can
            // issue many reads within the timeout.
            i2cNumBytesToRx = 0;
            i2cDataRead[i2cNumBytesToRx++] = 0;
            Stopwatch waitWatch = Stopwatch.StartNew();
            do
            {
                i2cStatus = (int)FTDI_I2C_instance.I2Cread(slaveAddressI2C, i2cNumBytesToRx, i2cDataRead, ref i2cNumBytesRxd, readOptionI2C);
            } while ((i2cStatus != 0 || i2cDataRead[0] != specificByte) && waitWatch.ElapsedMilliseconds < i2cReadTimeout);

            // The loop can also end on the timeout, so both conditions are checked again to tell
            // success from giving up.
            if (i2cStatus != 0 || i2cDataRead[0] != specificByte)
            {
                Console.WriteLine("Dont receive byte.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The I2C version of the upload. It waits for the device's 'C', sends the header, sends it
        /// a second time, and then sends the data blocks. The header gets up to RETRY_NO sends, each
        /// wait lasts up to i2cReadTimeout milliseconds, and there is no cancel.
        /// </summary>
        public bool YmodemUploadFile_I2C(string path)
        {
            // start timer
            _stopWatch = Stopwatch.StartNew();
            // Taken right after StartNew, so it is near 0, and the subtraction at the end yields
            // the elapsed time.
            _uploadTime = _stopWatch.ElapsedMilliseconds;

            int packetNumber = 0;
            int invertPacketNumber = 255;
            byte[] data = new byte[1024];
            byte[] CRC = new byte[2];
            uint transferResult = 0;
            int bytesRead;
            // As in the UART upload, the file is opened outside the try, so a missing file throws
            // before the device is contacted.
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                // send initial packet with informations about transfer

                if (!readSpecificByte_I2C(C))
                {
                    Console.WriteLine("Can't continue the transfer.");
                    Console.WriteLine("Error: not received ask for packet.");
                    return false;
                }

                // The header is sent again until success, a double CA or RETRY_NO sends.
                int timeoutRetry = 0;
                // The post-increment compares before adding, so timeoutRetry values 0 to 4 pass
                // and at most RETRY_NO headers are sent; a reply other than ACK or CA simply leads
                // to a resend.
                while (transferResult != 1 && timeoutRetry++ < RETRY_NO)
                {
                    sendYmodemInitialPacket_I2C(SOH,
                                            packetNumber,
                                            invertPacketNumber,
                                            data,
                                            128,
                                            path,
                                            fileStream,
                                            CRC,
                                            2);
                    // Only one read attempt is made. A failed read returns the buffer's first
                    // byte, preset to 0, which matches neither ACK nor CA and costs one attempt.
                    byte receiverResult = readOneByte_I2C();
                    if (receiverResult == ACK)
                    {
                        // After the ACK, readSpecificByte_I2C polls for up to i2cReadTimeout ms
                        // for 'C'; if 'C' never comes, the header is sent again.
                        if (readSpecificByte_I2C(C))
                        {
                            transferResult = 1;
                            Console.WriteLine("First packet is sent");
                        }
                    }
                    else if (receiverResult == CA)
                    {
                        // A CA counts only if a second CA arrives within the polling timeout;
                        // otherwise the header is resent.
                        if (readSpecificByte_I2C(CA))
                        {
                            Console.WriteLine("Operation abort by other side");
                            return false;
                        }
                    }
                }
                if (transferResult != 1)
                {
                    Console.WriteLine("First packet transfer failed.");
                    return false;
                }
                //send second init packet because the device doesn't accept the first packet
                sendYmodemInitialPacket_I2C(SOH,
                                        packetNumber,
                                        invertPacketNumber,
                                        data,
                                        128,
                                        path,
                                        fileStream,
                                        CRC,
                                        2);
                // The second header must be answered by ACK and then 'C', each within its own
                // polling timeout, with no resend.
                if (!readSpecificByte_I2C(ACK))
                {
                    Console.WriteLine("Can't send the initial packet.");
                    return false;
                }
                else if (!readSpecificByte_I2C(C))
                {
                    Console.WriteLine("Can't continue the transfer.");
                    return false;
                }

                // send the entire file
                Console.WriteLine("Transfer is commencing");
                do
                {
                    // Blocks are read, padded and numbered as in the UART upload, but each is sent
                    // only once. A missing ACK within the timeout ends the upload with false, and
                    // no CA is sent.
                    bytesRead = fileStream.Read(data, 0, 1024);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    if (bytesRead != 1024)
                    {
                        for (int i = bytesRead; i < 1024; i++)
                            data[i] = 0;
                    }
                    packetNumber++;
                    if (packetNumber > 255)
                        packetNumber -= 256;
                    invertPacketNumber = 255 - packetNumber;
                    Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    // The array-only overload is used here; the array is exactly 1024 bytes, the
                    // same length that is sent.
                    CRC = serialCrc.ComputeChecksumBytes(data);

                    sendYmodemPacket_I2C(STX,
                                         packetNumber,
                                         invertPacketNumber,
                                         data,
                                         1024,
                                         CRC,
                                         2);
                    if (!readSpecificByte_I2C(ACK))
                    {
                        Console.WriteLine("Couldn't send a packet.");
                        return false;
                    }

                    Console.WriteLine("Packet number " + packetNumber + " is sent");
                } while (1024 == bytesRead);
                // send EOT
                sendOneByte_I2C(EOT);

                // On I2C only an ACK is awaited after EOT, while the UART path also waits for 'C'.
                if (!readSpecificByte_I2C(ACK))
                {
                    Console.WriteLine("Can't send the EOT packet.");
                    return false;
                }
                // send closing transfer with empty packet
                packetNumber = 0;
                invertPacketNumber = 255;
                data = new byte[1024];
                CRC = new byte[2];
                // The closing frame is block 0 with 128 zero bytes taken from the fresh array.
                sendYmodemClosingPacket_I2C(SOH,
                                        packetNumber,
                                        invertPacketNumber,
                                        data,
                                        128,
                                        CRC,
                                        2);
                if (!readSpecificByte_I2C(ACK))
                {
                    Console.WriteLine("Can't complete the transfer.");
                    return false;
                }
            }
            catch (TimeoutException)
            {
                // A TimeoutException from any call in the try becomes a plain Exception, so
                // callers see a throw rather than false; the finally still closes the file.
                throw new Exception("Device does not answering");
            }
            finally
            {
                fileStream.Close();
            }
            // Only successful uploads reach this point; the false returns leave _stopWatch running
            // and _uploadTime at its start value.
            _uploadTime = _stopWatch.ElapsedMilliseconds - _uploadTime;
            _stopWatch.Stop();
            Console.WriteLine("File transfer is succesful : " + _uploadTime + "ms");
            return true;
        }

        /// <summary>
        /// Builds the same name, NUL, size, NUL and zero-fill payload as sendYmodemInitialPacket,
        /// then sends it through the I2C framing.
        /// </summary>
        private void sendYmodemInitialPacket_I2C(byte header,
                                             int packetNumber,
                                             int invertedPacketNumber,
                                            byte[] data,
                                            int dataSize,
                                            string path,
                                            FileStream fileStream,
                                            byte[] CRC,
                                            int crcSize)
        {
            string fileName = Path.GetFileName(path);
            string size = fileStream.Length.ToString();
            int i = 0;
            for (; i < fileName.Length && fileName[i] != 0; ++i)
            {
                data[i] = (byte)fileName[i];
            }
            data[i] = 0;
            int j = 0;
            for (; j < size.Length && size[j] != 0; ++j)
            {
                data[i + 1 + j] = (byte)size[j];
            }
            data[i + 1 + j] = 0;
            for (int k = i + 1 + j + 1; k < dataSize; k++)
            {
                data[k] = 0;
            }
            Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = serialCrc.ComputeChecksumBytes(data, dataSize);
            sendYmodemPacket_I2C(header,
                            packetNumber,
                            invertedPacketNumber,
                            data,
                            dataSize,
                            CRC,
                            crcSize);
        }

        /// <summary>
        /// Same CRC step as sendYmodemClosingPacket, with the frame sent over I2C.
        /// </summary>
        private void sendYmodemClosingPacket_I2C(byte header,
                                             int packetNumber,
                                             int invertedPacketNumber,
                                             byte[] data,
                                             int dataSize,
                                             byte[] CRC,
                                             int crcSize)
        {
            Crc16Ccitt serialCrc = new Crc16Ccitt(InitialCrcValue.Zeros);
            CRC = serialCrc.ComputeChecksumBytes(data);
            sendYmodemPacket_I2C(header,
                            packetNumber,
                            invertedPacketNumber,
                            data,
                            dataSize,
                            CRC,
                            crcSize);
        }

        /// <summary>
        /// Sends the header byte as its own I2C write through sendOneByte_I2C. It then packs the
        /// block number, complement, dataSize data bytes and crcSize CRC bytes into i2cData for a
        /// second write. That second write is 2 + 1024 + 2 = 1028 bytes for a data block and 132
        /// bytes for a 128-byte block.
        /// </summary>
        private void sendYmodemPacket_I2C(byte header,
                                      int packetNumber,
                                      int invertedPacketNumber,
                                      byte[] data,
                                      int dataSize,
                                      byte[] CRC,
                                      int crcSize)
        {
            uint i = 0;

            sendOneByte_I2C(header);

            i2cNumBytesToTx = 0;
            i2cData[i2cNumBytesToTx++] = (byte)packetNumber;
            i2cData[i2cNumBytesToTx++] = (byte)invertedPacketNumber;
            for (i = 0; i < dataSize; i++)
            {
                // Data starts at offset 2, after the two number bytes; the loop leaves i equal to
                // dataSize, which is then added to the count.
                i2cData[i + i2cNumBytesToTx] = data[i];
            }

            i2cNumBytesToTx += i;
            for (i = 0; i < crcSize; i++)
            {
                i2cData[i + i2cNumBytesToTx] = CRC[i];
            }
            i2cNumBytesToTx += i;
            int j = 0;
            do
            {
                // Retried up to 100 times back to back until the status is 0. The result is only
                // logged, and the upload learns of a lost frame only through the missing ACK.
                i2cStatus = (int)FTDI_I2C_instance.I2Cwrite(slaveAddressI2C, i2cNumBytesToTx, i2cData, ref i2cNumBytesTxd, writeOptionI2C);
                j++;
            } while (i2cStatus != 0 && j < 100);


            if (i2cStatus == 0) Console.WriteLine("Send " + i2cNumBytesTxd + " Bytes OK.");
            else Console.WriteLine("Send " + i2cNumBytesTxd + " Bytes ERROR.");
        }

        /// <summary>
        /// Reads exactly dataSize bytes in one I2C read and loops until the status is 0 and the full
        /// count has arrived, for up to i2cReadTimeout milliseconds; a failed read leaves data zero.
        /// </summary>
        private void receiveYmodemPacket_I2C(out byte[] data, int dataSize)
        {
            // A new array is returned on every call, so a failed read leaves it all zero; in the
            // download that makes data[0] differ from SOH.
            data = new byte[dataSize];
            uint i = 0;
            i2cNumBytesToRx = 0;
            i2cNumBytesRxd = 0;

            // After this loop i2cNumBytesToRx equals dataSize, which the read below uses as its
            // requested count.
            for (i2cNumBytesToRx = 0; i2cNumBytesToRx < dataSize; i2cNumBytesToRx++)
                i2cDataRead[i2cNumBytesToRx] = 0;

            Stopwatch waitWatch = Stopwatch.StartNew();
            do
            {
                // This read passes the literal option 0x0B, not readOptionI2C.
                i2cStatus = (int)FTDI_I2C_instance.I2Cread(slaveAddressI2C, i2cNumBytesToRx, i2cDataRead, ref i2cNumBytesRxd, 0x0B);
            } while ((i2cStatus != 0 || i2cNumBytesRxd < i2cNumBytesToRx) && waitWatch.ElapsedMilliseconds < i2cReadTimeout);

            // If the wait ended by timeout with status 0 but fewer bytes than requested, the
            // buffer is still copied, unread zeros included.
            if (i2cStatus == 0)
            {
                for (i = 0; i < dataSize; i++)
                    data[i] = i2cDataRead[i];
            }
        }

        /// <summary>
        /// Downloads a file the device sends over I2C, writes it to path, and returns the header's
        /// name and size through the out parameters. It sends the three-byte command and reads a
        /// four-byte reply whose status alone is checked. It then takes the 131-byte header frame
        /// and its separate CRC, then 1024-byte blocks, each with its CRC and an ACK sent back,
        /// then EOT and a closing frame.
        /// </summary>
        public bool YmodemDownloadFile_I2C(string path, out string fileName, out int size)
        {
            fileName = null;
            size = 0;

            // start timer
            _stopWatch = Stopwatch.StartNew();
            _downloadTime = _stopWatch.ElapsedMilliseconds;

            byte[] data;
            byte[] payload;
            byte[] CRC;
            byte[] receiveCRC;
            try
            {
                i2cNumBytesToTx = 0;
                i2cData[i2cNumBytesToTx++] = ET_SIGN_0;
                i2cData[i2cNumBytesToTx++] = ET_SIGN_1;
                i2cData[i2cNumBytesToTx++] = ET_REQ_READ_FLASH;
                // The command is written once, with the literal option 0x03 and no retry; a
                // nonzero status ends the download.
                i2cStatus = (int)FTDI_I2C_instance.I2Cwrite(slaveAddressI2C, i2cNumBytesToTx, i2cData, ref i2cNumBytesTxd, 0x03);
                if (i2cStatus != 0)
                {
                    Console.WriteLine("Command sent but Error");
                    return false;
                }

                i2cNumBytesToRx = 0;
                i2cDataRead[i2cNumBytesToRx++] = 0x00;
                i2cDataRead[i2cNumBytesToRx++] = 0x00;
                i2cDataRead[i2cNumBytesToRx++] = 0x00;
                i2cDataRead[i2cNumBytesToRx++] = 0x00;

                // Only the read status is tested; the four bytes read are not examined.
                i2cStatus = (int)FTDI_I2C_instance.I2Cread(slaveAddressI2C, i2cNumBytesToRx, i2cDataRead, ref i2cNumBytesRxd, 0x0B);
                if (i2cStatus != 0)
                {
                    Console.WriteLine("Read ACK Error");
                    return false;
                }

                // READ INITIAL PACKET
                receiveYmodemPacket_I2C(out data, 131);
                // The 131 bytes are SOH, block number, complement and 128 payload bytes. Only the
                // SOH is checked, not the numbers, and the CRC follows in its own two-byte read.
                if (data[0] != SOH)
                {
                    Console.WriteLine("Can't receive the initial packet.");
                    return false;
                }
                Console.WriteLine("Receive the initial packet.");
                // The payload is data[3..130], the part the CRC covers.
                payload = new byte[128];
                for (int i = 0; i < 128; i++)
                {
                    payload[i] = data[i + 3];
                }

                // GET FILE NAME AND SIZE
                byte[] nameBytes = new byte[64];
                byte[] sizeBytes = new byte[64];

                int index = 0;
                int sizeIndex = 0;

                // The name is copied from offset 3 until its NUL; the check on data[] happens
                // before the bounds check, so a name longer than 64 bytes fails on nameBytes[index].
                while (data[index + 3] != 0 && index < nameBytes.Length)
                {
                    nameBytes[index] = data[index + 3];
                    index++;
                }
                nameBytes[index++] = 0;
                // index ends at the name length, and after the NUL slot and the +3 it points at
                // the size text in data. For "fw.bin" it goes 6, then 7, then 10, which is data[3
                // + 7], the byte after the name's NUL.
                index = index + 3;
                // The size text runs until its NUL, with the same order of checks as for the name
                // and sizeBytes as the limit.
                while (data[index + sizeIndex] != 0 && sizeIndex < sizeBytes.Length)
                {
                    sizeBytes[sizeIndex] = data[index + sizeIndex];
                    sizeIndex++;
                }
                sizeBytes[sizeIndex++] = 0;

                // The 64-byte arrays are decoded whole; the name's trailing NULs are trimmed, and
                // the size text's are passed over by the number parser.
                fileName = Encoding.UTF8.GetString(nameBytes).TrimEnd('\0');
                // A size text that is not a plain decimal number throws FormatException, which is
                // not caught here and leaves the method.
                size = Convert.ToInt32(Encoding.UTF8.GetString(sizeBytes));

                //CHECK CRC
                Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                // The CRC is recomputed over the 128 payload bytes and compared with the two bytes
                // read next; a mismatch returns false without sending anything back.
                CRC = crc.ComputeChecksumBytes(payload);
                receiveYmodemPacket_I2C(out receiveCRC, 2);
                if (receiveCRC[0] != CRC[0] || receiveCRC[1] != CRC[1])
                {
                    Console.WriteLine("CRC Error.");
                    return false;
                }

                sendOneByte_I2C(ACK);

                //------------------------READ DATA PACKET-----------------------
                Console.WriteLine("Transfer is commencing");
                // Block payloads are collected as hex text, two characters per byte, and turned
                // back into bytes at the end.
                StringBuilder hex = new StringBuilder();
                int packetCount = 1;
                // Whole 1024-byte blocks are received until the size is covered; the file gets only
                // the first size bytes of them.
                int remaining = size;
                // For size 2500, remaining goes 2500, 1476, 452, -572, so three blocks (3072
                // bytes) arrive and 2500 bytes are written; a size of 0 skips straight to the EOT
                // wait.
                while (remaining > 0)
                {
                    // Each frame is 1027 bytes; neither its first byte nor its block numbers are
                    // checked.
                    receiveYmodemPacket_I2C(out data, 1024 + 3);

                    Console.WriteLine("Receive the data packet");

                    payload = new byte[1024];
                    for (int i = 0; i < 1024; i++)
                    {
                        payload[i] = data[i + 3];
                    }
                    hex.Append(ByteArrayToString(payload));
                    remaining = remaining - 1024;

                    //check Crc
                    crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    CRC = crc.ComputeChecksumBytes(payload);
                    receiveYmodemPacket_I2C(out receiveCRC, 2);
                    // A CRC mismatch on any block returns false; the blocks received so far are
                    // dropped and nothing is written.
                    if (receiveCRC[0] != CRC[0] || receiveCRC[1] != CRC[1])
                    {
                        Console.WriteLine("CRC Error.");
                        return false;
                    }
                    sendOneByte_I2C(ACK);
                    Console.WriteLine("Receive the packet no: " + packetCount++);
                }
                //---------------------------------------------------------------

                //-------------------------READ END TRANSFER---------------------

                if (!readSpecificByte_I2C(EOT))
                {
                    Console.WriteLine("Can't receive the EOT packet.");
                    return false;
                }
                // EOT was polled for up to i2cReadTimeout ms and is answered with an ACK.
                Console.WriteLine("Receive the EOT packet.");
                sendOneByte_I2C(ACK);

                // check last empty packet
                receiveYmodemPacket_I2C(out data, 128 + 3);
                // The received frame's bytes are not used. The CRC is checked against a new
                // 128-byte array, so the check passes when the device's CRC equals that of 128
                // zero bytes.
                payload = new byte[128];

                //check CRC
                crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                CRC = crc.ComputeChecksumBytes(payload);
                receiveYmodemPacket_I2C(out receiveCRC, 2);
                if (receiveCRC[0] != CRC[0] || receiveCRC[1] != CRC[1])
                {
                    Console.WriteLine("CRC Error.");
                    return false;
                }
                sendOneByte_I2C(ACK);
                //---------------------------------------------------------------

                // convert to byte array
                byte[] result = Form1.StringToByteArray(hex.ToString());

                // write to file
                FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                // FileMode.Create replaces any existing file at path, and only the first size
                // bytes of the block data are written, dropping the padding.
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                binaryWriter.Write(result, 0, size);

                // The writer is closed first, then the stream.
                binaryWriter.Close();
                fileStream.Close();
            }
            catch (TimeoutException)
            {
                // TimeoutException is converted the same way as in the I2C upload; other
                // exceptions, such as a bad size text, propagate unchanged.
                throw new Exception("Device does not answering");
            }
            // get process info and display
            _downloadTime = _stopWatch.ElapsedMilliseconds - _downloadTime;
            // Reached only after a complete transfer and file write.
            _stopWatch.Stop();
            Console.WriteLine("File transfer is succesful : " + _downloadTime + "ms");

            return true;
        }

        //------------------------UART COMMANDS------------------------------------------
        public bool wakeUpModule()
        {
            // The caller's ReadTimeout is saved so that every exit path can restore it after the
            // 2-second wait used here.
            int oldTimeoutMs = _serialPort.ReadTimeout;
            string resp = string.Empty;

            try
            {
                Console.WriteLine("Sending Wake Up AT");
                _serialPort.ReadTimeout = 2000;
                string sData = "\r";
                char[] charsInString = sData.ToCharArray();
                int length = charsInString.Length;

                // The port is opened here if needed, without setting _isUARTConnected, and is
                // given 250 ms before use.
                if (!_serialPort.IsOpen)
                {
                    _serialPort.Open();
                    Console.WriteLine("Opening the USB port");
                    Thread.Sleep(250);
                }

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                // A lone carriage return goes out first, followed by a 500 ms pause, before the AT
                // line.
                _serialPort.Write(charsInString, 0, length);

                //Good time to pause and allow the startup prompt to finish displaying
                Thread.Sleep(500);

                //Explicit assignment is needed here to avoid a kind of mono bug
                sData = "AT\r\n";
                charsInString = null;
                charsInString = sData.ToCharArray();
                length = charsInString.Length;

                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                // Characters are sent one at a time with uartCharacterDelay ms between them.
                for (int i = 0; i < charsInString.Length; i++)
                {
                    _serialPort.Write(charsInString, i, 1);
                    //waits 2ms between chars - UART can handle 2MBd
                    //no guarantees what the minimum amount required is
                    Thread.Sleep(uartCharacterDelay);
                }

                // Reads up to each carriage return, which ReadTo consumes but does not return, and
                // strips NULs, until OK or ERROR appears anywhere in the text gathered so far; a
                // reply of ERROR still returns true. If 2 s pass with no carriage return,
                // TimeoutException ends the call with false.
                while (!resp.Contains("OK") && !resp.Contains("ERROR"))
                {
                    resp += _serialPort.ReadTo("\r");
                    resp = RemoveSpecialCharacter(resp, '\0');
                }
                Console.WriteLine("Wake Up Answer AT: " + resp);
                _serialPort.ReadTimeout = oldTimeoutMs; //restore the timeout to initial value
                // wakeUpDelay ms is slept on every exit, success or failure.
                Thread.Sleep(wakeUpDelay);
                return true;
            }
            catch (TimeoutException)
            {
                _serialPort.ReadTimeout = oldTimeoutMs; //restore the timeout to initial value
                Thread.Sleep(wakeUpDelay);
                Console.WriteLine("ERROR TIMEOUT IN WAKE UP : " + resp);
                return false;
            }
            catch (Exception e)
            {
                // Any other failure, such as the port failing to open, restores the timeout and
                // returns false.
                _serialPort.ReadTimeout = oldTimeoutMs; //restore the timeout to initial value
                Console.WriteLine("ERROR " + e.Message + " IN WAKE UP");

                Thread.Sleep(wakeUpDelay);
                return false;
            }
        }

        public bool EtherLoRaSendStringUART(string s)
        {
            // Sends the string through the port's text encoding, with no delay and no reply check.
            _serialPort.Write(s);
            return true;
        }

        public bool EtherLoRaSendCharUART(byte c)
        {
            // The byte is turned into a one-character ASCII string before writing;
            // YmodemCancelTransfer sends its CA pair this way.
            _serialPort.Write(Encoding.ASCII.GetString(new byte[] { c }));
            return true;
        }

        private static string RemoveSpecialCharacter(string str, char chr)
        {
            // Drops every occurrence of chr and keeps the rest in order, so with chr '\0' the text
            // O, NUL, K becomes "OK".
            StringBuilder output = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c != chr)
                {
                    output.Append(c);
                }
            }
            return output.ToString();
        }

        /// <summary>
        /// Sends a command byte by byte and gathers the reply until OK, ERROR or End Of Menu shows
        /// up, then returns the gathered text with NULs removed. Reads use the port's current
        /// ReadTimeout, 10 s as set by SetSerialPort. Any exception, including a timeout, returns
        /// the literal "ERROR".
        /// </summary>
        public string EtherLoRaSendCommandUART(string at_cmd)
        {
            try
            {
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                byte[] chArray = Encoding.ASCII.GetBytes(at_cmd);
                // Encoding.ASCII yields one byte per character, so at_cmd.Length equals the array
                // length.
                for (int i = 0; i < at_cmd.Length; i++)
                {
                    _serialPort.Write(chArray, i, 1);
                    //waits 2ms between chars - UART can handle 2MBd
                    //no guarantees what the minimum amount required is
                    Thread.Sleep(uartCharacterDelay);
                }

                string rdata = string.Empty;
                while (!rdata.Contains("OK") && !rdata.Contains("ERROR") && !rdata.Contains("End Of Menu"))
                {
                    rdata += _serialPort.ReadTo("\r");
                    rdata = RemoveSpecialCharacter(rdata, '\0');
                }
                return rdata;
            }
            catch
            {
                return "ERROR";
            }
        }
    }
}
