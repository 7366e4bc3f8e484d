/*
 * Tests Int128 as a 16-byte value built from 32 hex digits or from bytes. Bad text makes an
 * invalid value instead of throwing, and ordering follows the bytes.
 */
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class Int128Tests
   {
      [Fact]
      public void HexTextRoundTripsThroughBytes( )
      {
         Int128 value = new Int128( "000102030405060708090a0b0c0d0eFF");
         Assert.True( value.IsValid);
         // Bytes keep the order of the text, so the hex pair at position 10 ends up at index 10.
         Assert.Equal( 10, value.GetBytes( )[10]);
         Assert.Equal( 0xFF, value.GetBytes( )[15]);
         // Output is always upper case, whatever the case of the input.
         Assert.Equal( "000102030405060708090A0B0C0D0EFF", value.ToString( ));
         Assert.Equal( value.ToString( ), new Int128( value.GetBytes( )).ToString( ));
      }

      [Theory]
      [InlineData( "0001")]
      [InlineData( "000102030405060708090A0B0C0D0EG0")]
      public void BadTextIsInvalid( string text)
      {
         // Too few digits or a non-hex character gives IsValid false.
         Assert.False( new Int128( text).IsValid);
      }

      [Fact]
      public void CompareToOrdersByTheBytes( )
      {
         Int128 low = new Int128( "0F000000000000000000000000000000");
         Int128 high = new Int128( "10000000000000000000000000000000");
         // The values differ only in their first byte, 0x0F against 0x10.
         Assert.True( low.CompareTo( high) < 0);
         Assert.True( high.CompareTo( low) > 0);
         Assert.Equal( 0, low.CompareTo( new Int128( low.ToString( ))));
      }
   }
}
