/*
 * Wraps a 128-bit value held as 16 bytes, built from a raw array or a 32-digit hex string. Bad
 * input leaves the byte array null instead of throwing, and IsValid reports this. Values are
 * ordered by their uppercase hex text.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Cyreza.EllaNor
{
   public class Int128 : IComparable<Int128>
   {
      private byte[] data = null;

      public bool IsValid { get { return data != null && data.Length == 16; } }
      public Int128 (byte[] array)
      {
         if (array == null || array.Length != 16) return;
         // The caller's array is kept by reference, so later changes to it show through GetBytes
         // and ToString.
         data = array;
      }

      /// <summary>
      /// Creates an Int128 from a string of 32 hex digits
      /// </summary>
      /// <param name="s"></param>
      public Int128 (string s)
      {
         if (s == null || s.Length != 32) return;
         data = new byte[16];
         for (int i = 0; i < 16; i++)
         {
            // Each character pair becomes one byte in order, so "0A" at the start gives data[0] =
            // 10.
            if (!Byte.TryParse (s.Substring (i*2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
            {
               data = null;                     // Mark as invalid
               return;
            }
         }
      }

      public byte[] GetBytes ()
      {
         return data;
      }

      public override string ToString ()
      {
         if (data == null || data.Length == 0) return null;

         string result = "";
         foreach (byte b in data)
         {
            result += String.Format (CultureInfo.InvariantCulture, "{0:X2}", b);
         }
         return result;
      }

      public int CompareTo (Int128 other)
      {
         // Both strings are 32 uppercase hex digits, so ordinal order equals unsigned big-endian
         // numeric order.
         return String.Compare (this.ToString (), other.ToString (), StringComparison.Ordinal);
      }
   }
}
