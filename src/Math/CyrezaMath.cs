/*
 * Bit helpers: a power-of-two test and a reversal of the lowest bits of a value.
 */
using System;

namespace Cyreza.EllaNor.Math
{
   public class CyrezaMath
   {
      public static bool IsPowerOfTwo(ulong x)
      {
         return (x != 0) && ((x & (x - 1)) == 0);
      }

      public static ulong ReverseLsbBits(ulong inputVal, int numberOfBits)
      {
         ulong result = 0ul;
         // The first n-1 bits are shifted and the last is added unshifted, so for example 3 (011)
         // over 3 bits gives 6 (110).
         for (int i = 0; i < numberOfBits - 1; i++)
         {
            if ((inputVal & (ulong)1) == 1ul)
            {
               result |= 1ul;
            }
            inputVal >>= 1;
            result <<= 1;
         }
         if (numberOfBits > 0 && (inputVal & (ulong)1) == 1ul)
         {
            result |= 1ul;
         }

         return result;
      }
   }
}
