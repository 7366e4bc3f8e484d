/*
 * Computes a table-driven CRC-16 with polynomial 0x1021, processing the most significant bit
 * first. The constructor stores the seed and fills a 256-entry table. ComputeChecksumBytes then
 * folds each input byte through that table and returns the result high byte first.
 */
namespace Cyreza.EllaNor.YModem
{
   public class Crc16
   {
      private const ushort poly = 0x1021;
      ushort[] table = new ushort[256];
      ushort initialValue;

      public byte[] ComputeChecksumBytes(byte[] bytes)
      {
         ushort crc = initialValue;
         for (int i = 0; i < bytes.Length; ++i)
         {
            // The top byte of the running CRC, XORed with the input byte, picks a table entry that
            // is XORed into the CRC shifted left by one byte.
            crc = (ushort) ((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
         }
         return new byte [] {(byte)(crc>>8), (byte)(crc&0xff)};
      }

      public Crc16(InitialCrcValue initialValue)
      {
         this.initialValue = (ushort) initialValue;
         ushort temp, a;
         for (int i = 0; i < table.Length; ++i)
         {
            temp = 0;
            // Entry i is the CRC of byte i placed in the high byte, computed one bit at a time
            // with the polynomial.
            a = (ushort)(i << 8);
            for (int j = 0; j < 8; ++j)
            {
                if (((temp ^ a) & 0x8000) != 0)
                {
                    temp = (ushort) ((temp << 1) ^ poly);
                }
                else
                {
                    temp <<= 1;
                }
                a <<= 1;
            }
            table[i] = temp;
        }
      }
   }
}
