/*
 * Extension methods that return a new array holding source followed by addition, leaving both
 * inputs unchanged. The single-byte overload wraps the byte in a one-element array first.
 */
using System;

namespace Cyreza.EllaNor.YModem
{
   public static class ByteArrayHelper
   {
      public static byte[] Append(this byte[] source, byte[] addition)
      {
         var resultBytes = new byte[source.Length + addition.Length];
         Buffer.BlockCopy(source, 0, resultBytes, 0, source.Length);
         Buffer.BlockCopy(addition, 0, resultBytes, source.Length, addition.Length);
         return resultBytes;
      }
      public static byte[] Append(this byte[] source, byte addition)
      {
         return source.Append(new [] { addition });
      }
   }
}
