/*
 * Tests parsing, packing, comparison and the casts between the two- and three-part version types,
 * along with the text each one rejects.
 */
using System;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class VersionTests
   {
      [Fact]
      public void Version16ParsesPacksAndCompares( )
      {
         Version16 v = new Version16( "1.2");
         Assert.Equal( "1.2", v.ToString( ));
         // The major part goes in the high byte, so "1.2" packs to 0x0102.
         Assert.Equal( 0x0102, v.Packed);
         Assert.Equal( v, new Version16( (ushort) 0x0102));
         // Parts compare as numbers, not as text, so 10 is above 2.
         Assert.True( v < new Version16( "1.10"));
         Assert.True( new Version16( "2.0") > new Version16( "1.255"));
         // Widening to three parts adds a zero patch.
         Assert.Equal( new Version24( 1, 2, 0), (Version24) v);
      }

      [Fact]
      public void Version24ParsesPacksAndCompares( )
      {
         Version24 v = new Version24( "1.2.3");
         Assert.Equal( "1.2.3", v.ToString( ));
         Assert.Equal( 0x010203u, v.Packed);
         // Only the low three bytes of the uint are used; the 0x01 in the top byte is ignored.
         Assert.Equal( v, new Version24( 0x01010203u));
         Assert.True( v < new Version24( "1.10.0"));
         Assert.True( v >= new Version24( "1.2.3"));
         // Narrowing drops the patch, so 1.2.9 becomes 1.2.
         Assert.Equal( new Version16( 1, 2), (Version16) new Version24( "1.2.9"));
      }

      [Theory]
      [InlineData( "1.2.3")]
      [InlineData( "256.0")]
      [InlineData( "1.-2")]
      public void Version16RejectsBadText( string text)
      {
         // Each case fails for a different reason: the wrong number of parts, a part above 255, or
         // a negative part.
         Assert.Throws<FormatException>( ( ) => new Version16( text));
      }

      [Theory]
      [InlineData( "1.2")]
      [InlineData( "1.2.256")]
      public void Version24RejectsBadText( string text)
      {
         Assert.Throws<FormatException>( ( ) => new Version24( text));
      }
   }
}
