/*
 * Pins Crc16Ccitt to the CRC-16/XMODEM check value 0x31C3 of "123456789", high byte first, and
 * checks the length overload.
 */
using System.Text;
using EtherLoRa_Updating_FW;
using Xunit;

namespace EtherLoRa_Updating_FW.Tests
{
    public class Crc16CcittTests
    {
        [Fact]
        public void CrcOfCheckStringIsXmodemHighByteFirst()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(new byte[] { 0x31, 0xC3 }, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksumBytes(check));
        }

        [Fact]
        public void LengthOverloadCoversOnlyThePrefix()
        {
            byte[] longer = Encoding.ASCII.GetBytes("123456789ABC");
            // The trailing "ABC" would change the CRC if it were read, so a match shows that only
            // nine bytes count.
            Assert.Equal(new byte[] { 0x31, 0xC3 }, new Crc16Ccitt(InitialCrcValue.Zeros).ComputeChecksumBytes(longer, 9));
        }
    }
}
