// Stand-in for a digital I/O device that these machines lack; it drives no hardware. It keeps in
// memory, per port index, the directions and outputs last pushed to the hardware, and the levels
// that the outside drives on the pins, which _GetInputs returns. It is abstract because IOPort
// looks for pins only among the members declared on the most derived class, so the caller's class
// declares them.
using System;

namespace Cyreza.EllaNor.IO
{
   public abstract class StandInIOPort : IOPort
   {
      public UInt64[] HardwareDirections { get; private set; }
      public UInt64[] HardwareOutputs { get; private set; }
      public UInt64[] DrivenLevels { get; private set; }

      protected StandInIOPort( )
      {
         HardwareDirections = new UInt64[PortsCount];
         HardwareOutputs = new UInt64[PortsCount];
         DrivenLevels = new UInt64[PortsCount];
      }

      protected override void _SetPinDirections( Int32 portIndex, UInt64 outputsMask)
      {
         HardwareDirections[portIndex] = outputsMask;
      }
      protected override void _SetOutputs( Int32 portIndex, UInt64 pinStates)
      {
         HardwareOutputs[portIndex] = pinStates;
      }
      protected override UInt64 _GetInputs( Int32 portIndex)
      {
         return DrivenLevels[portIndex];
      }
   }
}
