/*
 * Tests how an IOPort subclass turns its IOPin members into pins and how pin state moves between
 * pins and the board. Pins are given a port and a mask from their member names or from an
 * attribute. State set while the port is closed is held until Open pushes it to the hardware
 * arrays. IOBus packs several pins into one number for writing and reading.
 */
using System;
using Cyreza.EllaNor.IO;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class IOTests
   {
      // IOPort assigns the pin fields by reflection.
#pragma warning disable CS0649
      private class Board : StandInIOPort
      {
         /// <summary>
         /// Plain fields and properties become pins without an attribute: D2 ends up on port 0 with
         /// mask 4, and S3 on port 1 with mask 8.
         /// </summary>
         public IOPin D0, D1, D2;
         public IOPin S3 { get; set; }
         [IOPin( PortIndex = 2, PinNumber = 5)]
         public IOPin Led;
         [IOPin( Skip = true)]
         public IOPin D4;
      }
#pragma warning restore CS0649

      [Fact]
      public void PinsAreMadeFromMemberNamesAndAttributes( )
      {
         Board board = new Board( );
         // Three ports, because Led's attribute places it on port 2.
         Assert.Equal( 3, board.PortsCount);
         Assert.Equal( 0, board.D2.PortIndex);
         Assert.Equal( 4ul, board.D2.Mask);
         Assert.Equal( "D2", board.D2.Name);
         Assert.Equal( 1, board.S3.PortIndex);
         Assert.Equal( 8ul, board.S3.Mask);
         Assert.Equal( 2, board.Led.PortIndex);
         Assert.Equal( 0x20ul, board.Led.Mask);
         Assert.Null( board.D4);
      }

      [Fact]
      public void StateSetWhileClosedIsPushedOnOpenAndInputsComeBack( )
      {
         Board board = new Board( );
         board.D0.Output = PinState.High;
         board.D1.Direction = PinDirection.Output;
         board.D1.Output = PinState.High;
         // D0 was never made an output, so the High written to it does not stick.
         Assert.Equal( PinState.Low, board.D0.Output);
         // Nothing reaches the hardware while the port is closed.
         Assert.Equal( 0ul, board.HardwareOutputs[0]);
         // Reading an input needs an open port.
         Assert.Throws<InvalidOperationException>( ( ) => board.D2.Input);

         board.Open( );
         // Only D1 (mask 2) is an output, and it is high, so both words are 2.
         Assert.Equal( 2ul, board.HardwareDirections[0]);
         Assert.Equal( 2ul, board.HardwareOutputs[0]);
         board.DrivenLevels[0] = 7;
         // Driving 7 on port 0 sets bits 0 to 2, yet D1 still reads Low as an input because it is
         // an output; its PinState gives its High output level.
         Assert.Equal( PinState.High, board.D2.Input);
         Assert.Equal( PinState.Low, board.D1.Input);
         Assert.Equal( PinState.High, board.D1.PinState);

         board.D2.IsActiveLow = true;
         // An active-low pin that reads High is not active.
         Assert.False( board.D2.InputIsActive);
         board.D1.IsActiveLow = true;
         board.D1.OutputIsActive = true;
         // With active-low set, making the output active drives it Low, which clears bit 1 in the
         // hardware word.
         Assert.Equal( PinState.Low, board.D1.Output);
         Assert.Equal( 0ul, board.HardwareOutputs[0]);

         board.Close( );
         Assert.Equal( 0ul, board.HardwareDirections[0]);
         // Close clears the hardware directions, but the pin keeps its own direction for the next
         // Open.
         Assert.Equal( PinDirection.Output, board.D1.Direction);
      }

      [Fact]
      public void BusWritesAndReadsItsPins( )
      {
         Board board = new Board( );
         board.Open( );
         IOBus bus = new IOBus( );
         bus.AddPin( board.D0, 0);
         bus.AddPin( board.D1, 1);
         bus.AddPin( board.D2, 2);
         bus.Direction = PinDirection.Output;
         // 5 is binary 101, so D0 and D2 go high and D1 goes low.
         bus.Output = 5;
         Assert.Equal( PinState.High, board.D0.Output);
         Assert.Equal( PinState.Low, board.D1.Output);
         Assert.Equal( 5ul, board.HardwareOutputs[0]);
         Assert.Equal( 5ul, bus.Output);

         bus.Inverted = true;
         bus.Output = 5;
         // Inverted writes the complement within the three pins (5 becomes 2), while reading back
         // undoes it and still gives 5.
         Assert.Equal( 2ul, board.HardwareOutputs[0]);
         Assert.Equal( 5ul, bus.Output);

         IOBus inputs = new IOBus( );
         inputs.AddPin( board.S3, 0x100ul);
         inputs.AddPin( board.Led, 0);
         board.DrivenLevels[1] = 8;
         // Driving 8 on port 1 raises S3, so the bus reports the value it was added with; Led
         // stays low and adds nothing.
         Assert.Equal( 0x100ul, inputs.Input);
         // Reading through the bus leaves S3 as an input.
         Assert.Equal( 0ul, board.HardwareDirections[1]);
      }
   }
}
