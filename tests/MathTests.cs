/*
 * Tests the CyrezaMath bit helpers at their edge values.
 */
using Cyreza.EllaNor.Math;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class MathTests
   {
      [Fact]
      public void IsPowerOfTwo( )
      {
         // Zero has no set bit, so it is not a power of two.
         Assert.False( CyrezaMath.IsPowerOfTwo( 0));
         Assert.False( CyrezaMath.IsPowerOfTwo( 6));
         Assert.True( CyrezaMath.IsPowerOfTwo( 8));
         // The top bit of a ulong still counts.
         Assert.True( CyrezaMath.IsPowerOfTwo( 1ul << 63));
      }

      [Fact]
      public void ReverseLsbBits( )
      {
         Assert.Equal( 0b1100ul, CyrezaMath.ReverseLsbBits( 0b0011, 4));
         // Bits above the given count are dropped before reversing, and a count of zero yields
         // zero.
         Assert.Equal( 0b1100ul, CyrezaMath.ReverseLsbBits( 0b11110011, 4));
         Assert.Equal( 0ul, CyrezaMath.ReverseLsbBits( 0b1111, 0));
      }
   }
}
