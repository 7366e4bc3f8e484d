/*
 * Enumerations for YModem: initial CRC register values and the stages of a transfer.
 */
namespace Cyreza.EllaNor.YModem
{
   public enum InitialCrcValue
   {
      Zeros = 0, // 16 zeros
      NonZero1 = 0xffff,
      NonZero2 = 0x1D0F, //0x1D0F = 7439
   }

   public enum YModemState
   {
      AwaitingStart,
      SendingHeader,
      SendingData,
      Completing,
      Aborting,
      SendingEmptyHeader
   }
}
