/*
 * Sends one file over a stream as a YMODEM-style batch, using a state machine in SendFile. Each
 * loop pass writes the packet for the current state, reads one response byte and picks the next
 * state from it. Header, data and closing packets are zero-padded to 128 or 1024 bytes. Each is
 * framed with a start byte, the block number, its complement and a CRC-16 from Crc16. Timeouts, a
 * double CAN, a bad reply to the closing header and repeated refusals all end the transfer with an
 * exception.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Cyreza.EllaNor.YModem
{
   public class YModem
   {
      public const String SOH = "\x01";
      public const String STX = "\x02";
      public const String ACK = "\x06";
      public const String NACK = "\x15";
      public const String CAN = "\x18";
      public const String CANCAN = CAN + CAN;
      public const String C = "C";
      public const String EOT = "\x04";

      /// <summary>
      /// The value is in milliseconds and is shared by every transfer. It sets the stream
      /// ReadTimeout and is also the wall-clock limit in ReadByte.
      /// </summary>
      public static int Timeout = 12000; // Could change as required...

      public static void SendFile(Stream stream, string fileName, byte[] bytes, DateTime lastModificationDateTime)
      {
         // The header goes out as block 0 and data starts at block 1. WrapAndSignPacketData keeps
         // only the low eight bits, so block 256 is sent as 0.
         int packetNumber = 0;
         // CreateFilePacketData sets the end offset, but the start only moves to it after an ACK,
         // so a refused block is rebuilt from the same offset and resent.
         int startOfBlockPosition = 0;
         int endOfBlockPosition = 0;
         int badResponseCount = 0;
         string badResponses = "";
         if (stream.CanTimeout) stream.ReadTimeout = Timeout;       // a blocking stream throws after Timeout too...

         // This state writes nothing, so the loop just reads and discards bytes until the receiver
         // sends C.
         YModemState state = YModemState.AwaitingStart;

         bool finished = false;
         do
         {
            byte[] bytesToSend = null;

            switch (state)
            {
               case YModemState.SendingHeader:
                  bytesToSend = WrapAndSignPacketData(packetNumber, PadData(CreateHeaderPacket(fileName, bytes.Length, lastModificationDateTime)));
                  break;

               case YModemState.Aborting:
                  bytesToSend = Encoding.ASCII.GetBytes(CANCAN);
                  break;

               case YModemState.SendingData:
                  bytesToSend = WrapAndSignPacketData(packetNumber, PadData(CreateFilePacketData(startOfBlockPosition, bytes, out endOfBlockPosition)));
                  break;

               case YModemState.Completing:
                  bytesToSend = Encoding.ASCII.GetBytes(EOT);
                  break;

               case YModemState.SendingEmptyHeader:
                  // An all-zero block 0 tells the receiver that no more files follow.
                  bytesToSend = WrapAndSignPacketData(0, PadData(new byte[] {}));
                  break;

            }

            if (bytesToSend != null)
            {
               stream.Flush();
               stream.Write(bytesToSend, 0, bytesToSend.Length);
            }

            // ReadByte throws on timeout instead of returning -1, so the byte cast always sees a
            // real value.
            int nextByteAsInt = ReadByte(stream);
            string responseCode = Encoding.ASCII.GetString(new[] { (byte)nextByteAsInt });

            switch (state)
            {
               case YModemState.AwaitingStart:
                  if (responseCode == C)
                  {
                     state = YModemState.SendingHeader;
                  }
                  break;

               case YModemState.SendingHeader:
                  if (responseCode == ACK)
                  {
                     // Taking the receiver's C here keeps it from being read as the reply to the
                     // first data block, where a C would throw.
                     ReadByte(stream);       // consume the "C" we get after a file header packet is received...
                     state = YModemState.SendingData;

                     packetNumber++;
                     if (packetNumber > 255)
                     {
                        packetNumber = 1;
                     }
                  }
                  break;

               case YModemState.Completing:
                  // Either C or ACK after EOT moves on to the closing empty header; an ACK is
                  // followed by the C that asks for it.
                  if (responseCode == C || responseCode == ACK)
                  {
                     if (responseCode == ACK) ReadByte(stream);       // consume the "C" after the EOT's ACK...
                     state = YModemState.SendingEmptyHeader;
                  }
                  break;

               case YModemState.SendingEmptyHeader:
                  if (responseCode == ACK)
                  {
                     finished = true;
                  }
                  else
                  {
                     throw new InvalidOperationException("Error after sending empty header....  Received: " + responseCode);
                  }
                  break;

               case YModemState.Aborting:
                  if (responseCode == ACK)
                  {
                     finished = true;
                  }
                  break;

               case YModemState.SendingData:
                  if (responseCode == ACK)
                  {
                     badResponseCount = 0;
                     badResponses = "";
                     packetNumber++;

                     startOfBlockPosition = endOfBlockPosition;
                     // An empty file still sends one zero-filled 128-byte block 1 before reaching
                     // this check. For 2500 bytes, blocks of 1024, 1024 and 452 are sent, and the
                     // last is padded to 1024.
                     if (startOfBlockPosition >= bytes.Length)
                     {
                        state = YModemState.Completing;
                     }
                  }
                  else
                  {
                     if (responseCode == CAN)
                     {
                        // A lone CAN is paired with the next byte. Only two in a row abort; any
                        // other pair is counted as a bad response.
                        int secondNextByteAsInt = ReadByte(stream);
                        responseCode += Encoding.ASCII.GetString(new[] { (byte)secondNextByteAsInt });
                        if (responseCode == CANCAN)
                        {
                           throw new Exception("Abort request received.");
                        }
                     }

                     if(responseCode == C)
                     {
                        throw new Exception("Received C after starting to send data...");
                     }

                     badResponses += responseCode;
                     // The counter resets on each ACK, so only eleven refusals in a row for the
                     // same block cause the throw.
                     badResponseCount++;

                     if (badResponseCount > 10)
                     {
                        throw new Exception("More then 10 errors....  Trying to send file.  Invalid Responses Are: " + badResponses);
                     }
                  }

                  break;
            }

         } while (!finished);
      }

      private static int ReadByte(Stream stream)
      {
         // Ticks are in 100 ns units, so dividing the elapsed ticks by 10000 gives milliseconds to
         // compare with Timeout. Each call starts its own limit.
         long start = DateTime.Now.Ticks;

         int readResult = -1;
         while (readResult == -1)
         {
            readResult = stream.ReadByte();
            if (readResult == -1)
            {
               // ReadByte returns -1 when no data is there, so the loop sleeps 1 ms and polls
               // again.
               Thread.Sleep(1);
            }
            if (((DateTime.Now.Ticks - start) / 10000) > YModem.Timeout)
            {
               throw new InvalidOperationException(
                  "Timeout while waiting for data.");
            }
         }
         return readResult;
      }

      private static byte[] PadData(byte[] data)
      {
         if (data.Length == 128 || data.Length == 1024)
         {
            return data;
         }

         // Data of 128 bytes or fewer becomes 128 bytes, and anything longer becomes 1024. For
         // example, 40 bytes pad to 128 and 452 pad to 1024, with zeros filling the rest.
         var paddedData = data.Length > 128 ? new byte[1024] : new byte[128];
         for (var currentIndex = 0; currentIndex < data.Length; currentIndex++)
         {
            paddedData[currentIndex] = data[currentIndex];
         }
         return paddedData;
      }

      private static byte[] WrapAndSignPacketData(int currentPacketId, byte[] packetData)
      {
         if (packetData.Length > 1024)
         {
            throw new Exception("YMODEM does not support more then 1024 bytes of data in a packet.");
         }

         // The frame is three header bytes, then the data, then two CRC bytes: 133 bytes for a
         // 128-byte block and 1029 for a 1024-byte block. STX marks the larger size and SOH the
         // smaller.
         var b = new byte[packetData.Length > 128 ? 1029 : 133];
         b[0] = Encoding.ASCII.GetBytes(packetData.Length > 128 ? STX : SOH)[0];
         b[1] = (byte)currentPacketId;
         // The complement lets the receiver check the block number. Block 1 pairs with 254.
         b[2] = (byte)(255 - currentPacketId);
         for (var currentIndex = 0; currentIndex < packetData.Length; currentIndex++)
         {
            b[currentIndex + 3] = packetData[currentIndex];
         }

         var crc16 = new Crc16(InitialCrcValue.Zeros);
         // The CRC covers only the data field, not the three header bytes.
         byte[] crcBytes = crc16.ComputeChecksumBytes(packetData);
         b[b.Length - 2] = crcBytes[0];
         b[b.Length - 1] = crcBytes[1];

         return b;
      }

      private static byte[] CreateHeaderPacket(string fileName, int fileLength, DateTime lastModificationDateTime)
      {
         // The header holds the name, a NUL, the decimal length, a space, the modification time in
         // octal seconds since 1970-01-01, and " 000000". For example, a 2500-byte file at 86400
         // seconds gives "2500 250600". PadData's zeros then end the text.
         return Encoding.ASCII.GetBytes(fileName + "\0" + fileLength + " " + Convert.ToString((int)(lastModificationDateTime - new DateTime(1970, 1, 1)).TotalSeconds, 8) + " 000000");
      }

      private static byte[] CreateFilePacketData(int currentFilePosition, byte[] bytes, out int newFilePosition)
      {
         // Each block holds at most 1024 bytes of what remains after currentFilePosition. The new
         // position is returned through the out parameter.
         var numBytesToSend = bytes.Length - currentFilePosition;
         if (numBytesToSend > 1024)
         {
            numBytesToSend = 1024;
         }

         newFilePosition = currentFilePosition + numBytesToSend;
         var b = new byte[numBytesToSend];
         for (var currentIndex = 0; currentIndex < numBytesToSend; currentIndex++)
         {
            b[currentIndex] = bytes[currentFilePosition + currentIndex];
         }
         return b;
      }
   }
}
