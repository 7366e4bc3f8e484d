using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System;

namespace Cyreza.EllaNor
{

   /// <summary>
   /// Lists the serial ports present and, on request, checks each "COM" name against the device
   /// namespace before returning it.
   /// </summary>
   public static class ComPorts
   {
      private const UInt32 GENERIC_ALL = 0x10000000;
      private const UInt32 GENERIC_READ = 0x80000000;
      private const UInt32 GENERIC_WRITE = 0x40000000;
      private const UInt32 GENERIC_EXECUTE = 0x20000000;

      private const Int32 OPEN_EXISTING = 3;

      [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
      private static extern SafeFileHandle CreateFile (
         string lpFileName, UInt32 dwDesiredAccess,
         UInt32 dwShareMode, IntPtr pSecurityAttributes,
         UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes,
         IntPtr hTemplateFile);


      private const int ERROR_FILE_NOT_FOUND = 2;

      /// <summary>
      /// Names are only trimmed when the first entry starts with "COM", so non-Windows style port
      /// names are returned untouched.
      /// </summary>
      public static List<string> GetList ()
      {
         List<string> result = new List<string> ();
         result.AddRange (SerialPort.GetPortNames ());
         if (result.Count > 0 && result[0].StartsWith ("COM", StringComparison.OrdinalIgnoreCase))
         {
            result = _CleanupComPortList (result);
         }
         return result;
      }

      public static List<string> GetValidatedList ()
      {
         List<string> result = GetList ();
         if (result.Count > 0 && result[0].StartsWith ("COM", StringComparison.OrdinalIgnoreCase))
         {
            result = _ValidateAndFixComPortList (result);
         }
         return result;
      }

      /// <summary>
      /// Keeps "COM" plus the digits that follow and drops any trailing characters, e.g. "COM12x"
      /// becomes "COM12". Assumes every entry is at least three characters long.
      /// </summary>
      private static List<string> _CleanupComPortList (List<string> list)
      {
         List<string> result = new List<string> (list.Count);
         foreach (string comPort in list)
         {
            Int32 i = 3;           // Skip the first 3 chars (the "COM" part)...
            while (i < comPort.Length && Char.IsDigit (comPort [i]))
            {
               i++;
            }
            result.Add (comPort.Substring (0, i));
         }
         return result;
      }
      private static List<string> _ValidateAndFixComPortList (List<string> list)
      {
         List<string> results = new List<string> (list.Count);
         foreach (string comPort in list)
         {
            // Names of four characters or fewer, such as "COM9", are never probed and always kept.
            // A longer name that fails the probe is dropped unless the name one character shorter
            // exists.
            if (comPort.Length > 4 && !_PortExists (comPort))
            {
               // If we have something like "COM122" with 122 being invalid, we want to return COM12 if that exists (since COM122 will
               // create a filename of \\.\COM122, which, if COM122 doesn't exist on the system, will come back stating that the
               // file doesn't exist, which it doesn't...  so if we can find a port with one less digit, it should be ok...  However,
               // we cannot do that all the time since some systems have COM1 as valid, then COM10!  Therefore it appears that port numbers
               // are allocated in the order requested, but then re-used (which makes good sense actually).
               string shorterComPort = comPort.Substring (0, comPort.Length - 1);
               if (_PortExists (shorterComPort))
               {
                  results.Add (shorterComPort);
               }
            }
            else
            {
               results.Add (comPort);
            }
         }
         return results;
      }

      private static bool _PortExists (string portName)
      {
         // Share mode 0 asks for exclusive access, so a port already open elsewhere fails to open
         // but still counts as present below.
         using (var handle = CreateFile (@"\\.\" + portName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero,
            OPEN_EXISTING, 0, IntPtr.Zero))
         {
            // Must be read straight after CreateFile, before any other call that sets the last
            // error.
            int errorCode = Marshal.GetLastWin32Error ();
            // Only "file not found" means the port is absent; any other failure, such as access
            // denied, counts as present.
            bool result = !handle.IsInvalid || errorCode != ERROR_FILE_NOT_FOUND;
            if (!handle.IsInvalid)
            {
               handle.Close ();
            }
            return result;
         }

      }
   }
}
