/*
 * Tests the CRC and array helpers of the YModem code, then sends files over a pseudo-terminal to a
 * shell command launched by StartReceiver. The receiver is either rb, the scripted cancel bytes,
 * or silence, which test success, abort and timeout in turn. Each send test makes its own
 * temporary folder, so the linked tty and any received file are kept apart from other runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyreza.EllaNor.YModem;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class YModemTests
   {
      [Fact]
      public void Crc16OfTheCheckString( )
      {
         // The CRC starts from zeros and is computed over the ASCII bytes of "123456789".
         byte[] crc = new Crc16( InitialCrcValue.Zeros).ComputeChecksumBytes( Encoding.ASCII.GetBytes( "123456789"));
         Assert.Equal( new byte[] { 0x31, 0xC3 }, crc);
      }

      [Fact]
      public void AppendLeavesItsInputsAsTheyWere( )
      {
         byte[] source = { 1, 2 };
         byte[] addition = { 3 };
         // Both Append overloads return a new array, as the next two checks confirm.
         Assert.Equal( new byte[] { 1, 2, 3, 4 }, source.Append( addition).Append( (byte) 4));
         Assert.Equal( new byte[] { 1, 2 }, source);
         Assert.Equal( new byte[] { 3 }, addition);
      }

      [Fact]
      public void SendFileDeliversTheFileToRb( )
      {
         string folder = Directory.CreateTempSubdirectory( "ymodem").FullName;
         byte[] bytes = new byte[3000];
         // A fixed seed gives the same 3000 bytes on every run.
         new Random( 1).NextBytes( bytes);
         using (Process receiver = StartReceiver( folder, "rb --ymodem -q"))
         using (SerialPort port = new SerialPort( Path.Combine( folder, "tty"), 115200))
         {
            port.Open( );
            // rb writes the file into its working directory under the name sent here, which is why
            // it is read back from the folder.
            YModem.YModem.SendFile( port.BaseStream, "data.bin", bytes, DateTime.UtcNow);
            Assert.True( receiver.WaitForExit( 10000));
         }
         Assert.Equal( bytes, File.ReadAllBytes( Path.Combine( folder, "data.bin")));
         Directory.Delete( folder, true);
      }

      [Fact]
      public void SendFileStopsWhenTheReceiverCancels( )
      {
         string folder = Directory.CreateTempSubdirectory( "ymodem").FullName;
         // After the opening exchange, the script sends the bytes that SendFile must treat as an
         // abort, then stays alive so the port does not close first.
         using (Process receiver = StartReceiver( folder, @"printf 'C\\006C\\030\\030'; sleep 10"))
         using (SerialPort port = new SerialPort( Path.Combine( folder, "tty"), 115200))
         {
            port.Open( );
            // The abort surfaces as a plain Exception with a fixed message.
            Exception e = Assert.Throws<Exception>( ( ) => YModem.YModem.SendFile( port.BaseStream, "a", new byte[200], DateTime.UtcNow));
            Assert.Equal( "Abort request received.", e.Message);
            receiver.Kill( true);
         }
         Directory.Delete( folder, true);
      }

      [Fact]
      public void SendFileTimesOutWhenTheReceiverIsSilent( )
      {
         string folder = Directory.CreateTempSubdirectory( "ymodem").FullName;
         int timeout = YModem.YModem.Timeout;
         // Timeout is static and shared, so it is saved above and restored after the test.
         YModem.YModem.Timeout = 500;
         using (Process receiver = StartReceiver( folder, "sleep 10"))
         using (SerialPort port = new SerialPort( Path.Combine( folder, "tty"), 115200))
         {
            port.Open( );
            Task send = Task.Run( ( ) => YModem.YModem.SendFile( port.BaseStream, "a", new byte[200], DateTime.UtcNow));
            // Wait throws AggregateException only when the send itself has failed; if it were
            // merely still running after 5000 ms, Wait would return false, so this requires the
            // timeout to fire.
            Assert.Throws<AggregateException>( ( ) => send.Wait( 5000));
            receiver.Kill( true);
         }
         YModem.YModem.Timeout = timeout;
         Directory.Delete( folder, true);
      }

      // socat joins a pty, linked as "tty" in folder, to the receiver's command run in folder.
      private static Process StartReceiver( string folder, string command)
      {
         ProcessStartInfo info = new ProcessStartInfo( "socat") { WorkingDirectory = folder };
         info.ArgumentList.Add( "PTY,link=" + Path.Combine( folder, "tty") + ",raw,echo=0");
         info.ArgumentList.Add( "SYSTEM:\"" + command + "\"");
         Process receiver = Process.Start( info);
         // Polls for the link for at most 100 × 50 ms = 5 s so that opening the SerialPort does
         // not race socat; after that the process is returned anyway.
         for (int i = 0; i < 100 && !File.Exists( Path.Combine( folder, "tty")); i++)
         {
            Thread.Sleep( 50);
         }
         return receiver;
      }
   }
}
