/*
 * Maps a multi-bit value onto a list of IOPins, so a group of pins can be written or read as one
 * number. Each IOBusPin pairs a pin with the bus bits it represents. Writing Output and reading
 * Input first push the bus Direction to every pin. Reading Output only reports each pin's latched
 * state and leaves directions alone. All pin access goes through IOPin, so the state is kept in
 * the pin's IOPort.
 */
using System;
using System.Collections.Generic;

namespace Cyreza.EllaNor.IO
{
   public class IOBusPin
   {
      public IOPin Pin { get; private set; }
      public UInt64 Mask { get; private set; }
      public IOBusPin( IOPin pin, int pinNumber)
      {
         if( pinNumber < 0 || pinNumber > 63)
            throw new ArgumentOutOfRangeException( "pinNumber", "Must be between 0 and 63.");

         this.Pin = pin;
         // For example, pinNumber 5 gives a mask of 0x20.
         this.Mask = 1ul << pinNumber;
      }
      /// <summary>
      /// The mask is not checked. A mask with several bits makes this pin stand for all of them: on
      /// write the pin goes High if any of those bits is set, and on read it sets all of them.
      /// </summary>
      public IOBusPin( IOPin pin, UInt64 mask)
      {
         this.Pin = pin;
         this.Mask = mask;
      }
   }
   /// <summary>
   /// Writes and reads a bus value through its pins: each pin carries the bits of its Mask, High for
   /// a set bit, or Low when Inverted. Writing Output and reading Input first set every pin to
   /// Direction.
   /// </summary>
   public class IOBus
   {
      public List<IOBusPin> Pins { get; private set; }
      public PinDirection Direction { get; set; }
      public Boolean Inverted { get; set; }
      public UInt64 Output
      {
         get { return _GetOutputs( ); }
         set
         {
            _UpdatePinDirections( );
            _SetOutputs( value);
         }
      }
      public UInt64 Input
      {
         get
         {
            _UpdatePinDirections( );
            return _GetInputs( );
         }
      }
      public IOBus( )
      {
         Pins = new List<IOBusPin>( );
      }

      public void AddPin( IOPin pin, int pinNumber)
      {
         Pins.Add( new IOBusPin( pin, pinNumber));
      }
      public void AddPin( IOPin pin, UInt64 mask)
      {
         Pins.Add( new IOBusPin( pin, mask));
      }

      private void _UpdatePinDirections( )
      {
         foreach( IOBusPin busPin in Pins)
         {
            busPin.Pin.Direction = Direction;
         }
      }
      private UInt64 _GetOutputs( )
      {
         UInt64 value = 0;
         foreach( IOBusPin busPin in Pins)
         {
            // Inverted is an XOR. For example, with Inverted set, a Low pin with mask 0x4
            // contributes 0x4.
            if( (busPin.Pin.Output == PinState.High) != Inverted) value |= busPin.Mask;
         }
         return value;
      }
      private void _SetOutputs( UInt64 value)
      {
         foreach( IOBusPin busPin in Pins)
         {
            // For example, value 0x3 with mask 0x2 and Inverted false drives the pin High.
            Boolean high = ((value & busPin.Mask) != 0) != Inverted;
            busPin.Pin.Output = high ? PinState.High : PinState.Low;
         }
      }
      private UInt64 _GetInputs( )
      {
         UInt64 value = 0;
         foreach( IOBusPin busPin in Pins)
         {
            // Pins left as outputs read Low here, because the port masks out output bits. The read
            // throws if the port is not open.
            if( (busPin.Pin.Input == PinState.High) != Inverted) value |= busPin.Mask;
         }
         return value;
      }
   }
}
