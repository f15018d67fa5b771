namespace EtherLoRa_Updating_FW
{
    public enum InitialCrcValue
    {
        Zeros = 0
    }

    /// <summary>
    /// CRC-16/XMODEM: polynomial 0x1021, no reflection, no final XOR, starting from the
    /// initial value given. The result is returned high byte first, the order YMODEM sends it.
    /// </summary>
    public class Crc16Ccitt
    {
        private const ushort poly = 0x1021;
        private readonly ushort initialValue;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return ComputeChecksumBytes(bytes, bytes.Length);
        }

        public byte[] ComputeChecksumBytes(byte[] bytes, int length)
        {
            ushort crc = initialValue;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(bytes[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ poly);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return new byte[] { (byte)(crc >> 8), (byte)crc };
        }
    }
}
