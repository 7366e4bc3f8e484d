/*
 * Holds a major.minor version as two bytes, packed into 16 bits with the major in the high byte.
 * Equality, hashing and every comparison operator go through Packed. For example, 1.2 packs to
 * 0x0102 and sorts below 2.0 at 0x0200. Text is parsed and printed using the current culture. The
 * explicit cast to Version24 adds a zero third byte.
 */
using System;
using System.Globalization;

namespace Cyreza.EllaNor {
   public struct Version16 {
      public byte Major { get; private set; }
      public byte Minor { get; private set; }
      /// <summary>
      /// Major fills bits 8 to 15 and Minor fills bits 0 to 7, so the packed value orders by major
      /// first and then by minor.
      /// </summary>
      public ushort Packed { get { return (UInt16) ((Major << 8) | Minor); } }

      // Properties that indicate that the version has not been set.
      public bool IsZero { get { return Packed == 0; } }

      public Version16 (byte major, byte minor) : this () {
         Major = major; Minor = minor;
      }

      public Version16 (ushort revision) : this () {
         // For example, 0x0102 gives Major 1 and Minor 2, and the byte cast keeps only the low
         // eight bits.
         Major = (byte) (revision >> 8);
         Minor = (byte) revision;
      }

      /// <summary>
      /// Will parse a string in the form of "Major.Minor" any other format
      /// will throw an exception.
      /// </summary>
      /// <param name="s"></param>
      public Version16 (string s) : this () {
         // Splitting on '.' must give exactly two parts, so "1" and "1.2.3" are both rejected.
         string[] vers = s.Split('.');
         if (vers.Length != 2) {
            throw new FormatException ("Version is not in Major.Minor format.");            
         }
         byte t;
         // NumberStyles.None accepts only digits, so signs, spaces and values above 255 all fail.
         if (!byte.TryParse (vers[0], NumberStyles.None, CultureInfo.CurrentCulture, out t)) {
            throw new FormatException ("Major version is not a valid number.");
         }
         byte t2;
         if (!byte.TryParse (vers[1], NumberStyles.None, CultureInfo.CurrentCulture, out t2)) {
            throw new FormatException ("Minor version is not a valid number.");
         }
         Major = t; Minor = t2;
      }

      public override string ToString ()
      {
         return string.Format (CultureInfo.CurrentCulture, "{0}.{1}", Major, Minor);
      }

      public override int GetHashCode ()
      {
         return Packed;
      }
      public override bool Equals (Object obj)
      {
         // The hash is the packed value itself, so this compares major and minor exactly.
         return obj is Version16 && GetHashCode () == obj.GetHashCode ();
      }

      public static bool operator < (Version16 v1, Version16 v2)
      {
         return v1.Packed < v2.Packed;
      }

      public static bool operator > (Version16 v1, Version16 v2)
      {
         return v1.Packed > v2.Packed;
      }

      public static bool operator <= (Version16 v1, Version16 v2)
      {
         return v1.Packed <= v2.Packed;
      }

      public static bool operator >= (Version16 v1, Version16 v2)
      {
         return v1.Packed >= v2.Packed;
      }

      public static bool operator == (Version16 v1, Version16 v2)
      {
         return v1.Packed == v2.Packed;
      }

      public static bool operator != (Version16 v1, Version16 v2)
      {
         return v1.Packed != v2.Packed;
      }

      public static explicit operator Version24 (Version16 version) {
         // The added third byte is zero, so 1.2 becomes 1.2.0.
         return new Version24 (version.Major, version.Minor, 0);
      }
   }
}
