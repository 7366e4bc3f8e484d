/*
 * Wraps a single bit of one IOPort register, selected by PortIndex and Mask. Direction, Output and
 * Input each use the port's masked getters and setters, so the state lives in the port and not
 * here. IsActiveLow maps the logical active and inactive values onto High and Low. Output writes
 * only take effect once the pin's Direction is Output, because the port ANDs output states with
 * its direction bits. Reading Input requires the port to be open.
 */
using System;

namespace Cyreza.EllaNor.IO
{
   public class IOPin
   {
      public IOPort IOPort { get; private set; }
      public int PortIndex { get; private set; }
      public UInt64 Mask { get; private set; }
      public string Name { get; set; }

      public bool IsActiveLow { get; set; }
      public bool IsActiveHigh
      {
         get { return !IsActiveLow; }
         set { IsActiveLow = !value; }
      }

      public PinDirection Direction
      {
         get
         {
            // Any nonzero masked direction bit means Output.
            return IOPort.GetPinDirections( PortIndex, Mask) == 0 ? 
               PinDirection.Input : PinDirection.Output;
         }
         set
         {
            // SetPinDirections changes only the bits in Mask. For example, Mask 0x08 set to Output
            // sets direction bit 3 and leaves the others as they were.
            UInt64 outputPinMask = (UInt64) (value == PinDirection.Output ? Mask : 0);
            IOPort.SetPinDirections( PortIndex, Mask, outputPinMask);
         }
      }

      public PinState PinState
      {
         get
         {
            // For an input pin, this read throws while the port is closed.
            return Direction == PinDirection.Input ? Input : Output;
         }
      }

      public PinState Output
      {
         get
         {
            return IOPort.GetOutputs( PortIndex, Mask) == 0 ?
               PinState.Low : PinState.High;
         }
         set
         {
            // If the pin is still an input, the port discards a High, so set Direction before
            // Output.
            UInt64 pinStateMask = (UInt64) (value == PinState.High ? Mask : 0);
            IOPort.SetOutputs( PortIndex, Mask, pinStateMask);
         }
      }

      public bool OutputIsActive
      {
         get
         {
            PinState ps = Output;

            return (IsActiveLow && ps == PinState.Low) ||
                   (IsActiveHigh && ps == PinState.High);
         }
         set
         {
            // High is driven for active-low pins made inactive and for active-high pins made
            // active. For example, an active-low pin set active becomes Low.
            if ((IsActiveLow && !value) || (!IsActiveLow & value))
            {
               Output = PinState.High;
            }
            else
            {
               Output = PinState.Low;
            }
         }
      }

      public bool OutputIsPassive
      {
         get { return !OutputIsActive; }
         set { OutputIsActive = !value; }
      }

      public bool OutputIsInactive
      {
         get { return !OutputIsActive; }
         set { OutputIsActive = !value; }
      }

      public PinState Input
      {
         get
         {
            // A pin configured as an output always reads Low, since the port clears output bits
            // from the input value.
            return IOPort.GetInputs( PortIndex, Mask) == 0 ?
               PinState.Low : PinState.High;
         }
      }

      public bool InputIsActive
      {
         get
         {
            PinState input = Input;

            return (IsActiveLow && input == PinState.Low) ||
                   (IsActiveHigh && input == PinState.High);
         }
      }

      public bool InputIsPassive
      {
         get { return !InputIsActive; }
      }

      public bool InputIsInactive
      {
         get { return !InputIsActive; }
      }

      /// <summary>
      /// Puts the pin on port index 0.
      /// </summary>
      public IOPin( IOPort ioPort, UInt64 mask) : this( ioPort, 0, mask) { }

      public IOPin( IOPort ioPort, int portIndex, UInt64 mask)
      {
         if( ioPort == null)
            throw new ArgumentNullException( "ioPort");
         else if( !Math.CyrezaMath.IsPowerOfTwo( mask))
            throw new ArgumentException( "Mask must be power of 2", "mask");

         this.IOPort = ioPort;
         this.PortIndex = portIndex;
         this.Mask = mask;
      }

   }
}
