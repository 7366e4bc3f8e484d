/*
 * Holds a major.minor.wip version as three bytes, packed into the low 24 bits of a uint with the
 * major in the top byte. Equality, hashing and all ordering operators use Packed, so 1.2.3 becomes
 * 0x010203 and sorts above 1.2.0 and below 1.3.0. Strings must have exactly three dot-separated
 * parts of digits only, each no more than 255. The explicit cast to Version16 drops Wip.
 */
using System;
using System.Globalization;

namespace Cyreza.EllaNor {
   public struct Version24 {
      public byte Major { get; private set; }
      public byte Minor { get; private set; }
      public byte Wip { get; private set; }

      /// <summary>
      /// Each part takes its own byte and bits 24 to 31 stay zero, so Packed always fits in an int.
      /// </summary>
      public uint Packed { get { return (UInt32) ((Major << 16) | (Minor << 8) | Wip); } }

      // Properties that indicate that the version has not been set.
      public bool IsZero { get { return Packed == 0; } }

      public Version24 (byte major, byte minor, byte wip) : this () {
         Major = major; Minor = minor; Wip = wip;
      }

      public Version24 (uint revision) : this () {
         // Bits above 23 are ignored, so 0x01010203 yields 1.2.3 just as 0x010203 does.
         Major = (byte) (revision >> 16);
         Minor = (byte) (revision >> 8);
         Wip = (byte) revision;
      }

      /// <summary>
      /// Will parse a string in the form of "Major.Minor.Wip" any other format
      /// will throw an exception.
      /// </summary>
      /// <param name="s"></param>
      public Version24 (string s) : this () {
         string[] vers = s.Split ('.');
         if (vers.Length != 3) {
            throw new FormatException ("Version is not in Major.Minor.Wip format.");
         }
         byte t;
         if (!byte.TryParse (vers[0], NumberStyles.None, CultureInfo.CurrentCulture, out t)) {
            throw new FormatException ("Major version is not a valid number.");
         }
         byte t2;
         if (!byte.TryParse (vers[1], NumberStyles.None, CultureInfo.CurrentCulture, out t2)) {
            throw new FormatException ("Minor version is not a valid number.");
         }
         byte t3;
         // NumberStyles.None admits digits only, so a value like "-1" or " 3" throws here.
         if (!byte.TryParse (vers[2], NumberStyles.None, CultureInfo.CurrentCulture, out t3)) {
            throw new FormatException ("WIP version is not a valid number.");
         }

         Major = t; Minor = t2; Wip = t3;
      }

      public override string ToString ()
      {
         return string.Format (CultureInfo.CurrentCulture, "{0}.{1}.{2}", Major, Minor, Wip);
      }

      public override int GetHashCode ()
      {
         // Packed is below 2^24, so the cast never goes negative and each version gets its own
         // hash.
         return (int) Packed;
      }
      public override bool Equals (Object obj)
      {
         // A matching hash means a matching Packed value, so this test is exact for two Version24
         // values.
         return obj is Version24 && GetHashCode () == obj.GetHashCode ();
      }

      public static bool operator < (Version24 v1, Version24 v2)
      {
         return v1.Packed < v2.Packed;
      }

      public static bool operator > (Version24 v1, Version24 v2)
      {
         return v1.Packed > v2.Packed;
      }

      public static bool operator <= (Version24 v1, Version24 v2)
      {
         return v1.Packed <= v2.Packed;
      }

      public static bool operator >= (Version24 v1, Version24 v2)
      {
         return v1.Packed >= v2.Packed;
      }

      public static bool operator == (Version24 v1, Version24 v2)
      {
         return v1.Packed == v2.Packed;
      }

      public static bool operator != (Version24 v1, Version24 v2)
      {
         return v1.Packed != v2.Packed;
      }

      public static explicit operator Version16 (Version24 version) {
         // Wip is lost, so 1.2.3 and 1.2.0 both become 1.2.
         return new Version16 (version.Major, version.Minor);
      }
   }
}
