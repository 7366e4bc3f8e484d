/*
 * Tests the generic array extensions for copying a range into another array and for comparing an
 * array against a range of another. Valid calls are traced to exact results, and bad indexes,
 * overflowing ranges and null targets must throw.
 */
using System;
using Cyreza.EllaNor.NativeTypeExtensions.GenericArray;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class ExtensionsTests
   {
      [Fact]
      public void CopySubsetToCopiesIntoTheTargetAtItsIndex( )
      {
         int[] target = new int[5];
         // Three source elements starting at source index 1 (2, 3, 4) land at target index 2, so
         // the first two slots keep their default zero.
         new[] { 1, 2, 3, 4 }.CopySubsetTo( target, 1, 2, 3);
         Assert.Equal( new[] { 0, 0, 2, 3, 4 }, target);
      }

      [Fact]
      public void CopySubsetToRejectsBadArguments( )
      {
         int[] source = { 1, 2, 3, 4 };
         // Each call is bad for a different reason: three elements from source index 2 run past
         // the four-element source, two slots from index 1 overflow a two-element target, and the
         // last uses a negative index.
         Assert.Throws<ArgumentOutOfRangeException>( ( ) => source.CopySubsetTo( new int[5], 2, 0, 3));
         Assert.Throws<ArgumentOutOfRangeException>( ( ) => source.CopySubsetTo( new int[2], 0, 1, 2));
         Assert.Throws<ArgumentOutOfRangeException>( ( ) => source.CopySubsetTo( new int[5], -1, 0, 1));
         Assert.Throws<ArgumentNullException>( ( ) => source.CopySubsetTo( null, 0, 0, 1));
      }

      [Fact]
      public void EqualsToSubsetComparesUpToLength( )
      {
         int[] array = { 1, 2, 3, 4 };
         // The last two arguments act as a start and an exclusive end, so (2, 4) compares against
         // array[2] and array[3].
         Assert.True( new[] { 3, 4 }.EqualsToSubset( array, 2, 4));
         Assert.False( new[] { 3, 5 }.EqualsToSubset( array, 2, 4));
         Assert.True( new[] { 1, 2 }.EqualsToSubset( array, 0, 2));
         // An end past the array's length gives false rather than an exception.
         Assert.False( new[] { 4, 5 }.EqualsToSubset( array, 3, 5));
         // Null elements at matching positions count as equal.
         Assert.True( new[] { "b", null }.EqualsToSubset( new[] { "a", "b", null }, 1, 3));
         Assert.Throws<ArgumentOutOfRangeException>( ( ) => new[] { 1 }.EqualsToSubset( array, -1, 0));
         Assert.Throws<ArgumentNullException>( ( ) => new[] { 1 }.EqualsToSubset( null, 0, 1));
      }
   }
}
