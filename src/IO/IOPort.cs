using System;
using System.Reflection;

namespace Cyreza.EllaNor.IO
{
   public enum PinDirection
   {
      Input = 0,
      Output = 1
   }
   public enum PinState
   {
      High = 0,
      Low = 1
   }

   /// <summary>
   /// Keeps direction and output words per port index and pushes them to hardware on Open and on
   /// each change while open; subclasses supply the hardware access.
   /// </summary>
   public abstract class IOPort
   {
      #region Protected fields
      protected UInt64[] _directions = null;
      protected UInt64[] _outputs = null;
      #endregion Protected fields

      #region Protected abstract methods
      protected abstract void _SetPinDirections( Int32 portIndex, UInt64 outputsMask);
      protected abstract void _SetOutputs( Int32 portIndex, UInt64 pinStates);
      protected abstract UInt64 _GetInputs( Int32 portIndex);
      #endregion Protected abstract methods

      #region Public properties
      public Boolean SetToInputsOnClose { get; set; }
      public Boolean IsOpen { get; protected set; }
      public Int32 PortsCount
      {
         // Zero until the constructor has sized the arrays from the declared pins.
         get { return _directions == null ? 0 : _directions.Length; }
      }
      #endregion Public properties

      public IOPort( )
      {
         // Runs in the base constructor, before subclass constructors, so pins are set before
         // subclass code runs and a subclass initialiser that assigns a pin field overwrites it.
         _InstantiatePinsFromAttributes( );
         SetToInputsOnClose = true;
      }

      #region Public methods
      public virtual void Open( )
      {
         // Outputs are written before directions so pins turning into outputs start at the kept
         // level rather than a stale one.
         for( Int32 i = 0; i < PortsCount; ++i)
         {
            _SetOutputs( i, _outputs[i]);
         }
         for( Int32 i = 0; i < PortsCount; ++i)
         {
            _SetPinDirections( i, _directions[i]);
         }

         IsOpen = true;
      }
      public virtual void Close( )
      {
         // Only ports that were opened are switched back to inputs; kept state is left as is for a
         // later Open.
         if( SetToInputsOnClose && IsOpen)
         {
            for( Int32 i = 0; i < PortsCount; ++i)
            {
               _SetPinDirections( i, 0);
            }
         }

         IsOpen = false;
      }

      public UInt64 GetPinDirections( Int32 portIndex, UInt64 pinMask)
      {
         UInt64 retval = GetPinDirections( portIndex);
         return retval & pinMask;
      }
      public UInt64 GetPinDirections( Int32 portIndex)
      {
         return _directions[portIndex];
      }
      public void SetPinDirections( Int32 portIndex, UInt64 outputsMask)
      {
         _directions[portIndex] = outputsMask;
         if( IsOpen)
         {
            _SetPinDirections( portIndex, _directions[portIndex]);
         }
      }
      public void SetPinDirections( Int32 portIndex, UInt64 pinMask, UInt64 outputsMask)
      {
         // Read-modify-write: bits outside pinMask keep their direction, e.g. old 0b1010, pinMask
         // 0b0100, outputsMask 0b0100 gives 0b1110.
         UInt64 outputPinMask = _directions[portIndex];
         outputPinMask &= ~pinMask;
         outputPinMask |= (outputsMask & pinMask);
         SetPinDirections( portIndex, outputPinMask);
      }

      public UInt64 GetOutputs( Int32 portIndex, UInt64 pinMask)
      {
         UInt64 retval = GetOutputs( portIndex);
         return retval & pinMask;
      }
      public UInt64 GetOutputs( Int32 portIndex)
      {
         return _outputs[portIndex];
      }
      /// <summary>
      /// Index is not checked; a port index at or above PortsCount throws IndexOutOfRangeException.
      /// </summary>
      public void SetOutputs( Int32 portIndex, UInt64 pinStates)
      {
         // Output states accepted only for outputs
         _outputs[portIndex] = pinStates & _directions[portIndex];
         if( IsOpen)
         {
            _SetOutputs( portIndex, _outputs[portIndex]);
         }
      }
      public void SetOutputs( Int32 portIndex, UInt64 pinMask, UInt64 pinStates)
      {
         UInt64 outputs = _outputs[portIndex];
         outputs &= ~pinMask;
         outputs |= (pinStates & pinMask);

         SetOutputs( portIndex, outputs);
      }

      public UInt64 GetInputs( Int32 portIndex, UInt64 pinMask)
      {
         UInt64 retval = GetInputs( portIndex);
         return retval & pinMask;
      }
      #endregion Public methods

      #region Protected methods
      protected UInt64 GetInputs( Int32 portIndex)
      {
         // Inputs need not get set to the port
         // Read values from the port, Logical AND with NOT (directions) to get only inputs
         if( !IsOpen) throw new InvalidOperationException( "Port is not open.");
         // Bits of output pins are cleared so only input levels are reported.
         return _GetInputs( portIndex) & ~_directions[portIndex];
      }
      #endregion Protected methods

      #region Private classes and methods
      private class _IOPinMember
      {
         public MemberInfo MemberInfo { get; set; }
         public IOPinAttribute PinAttribute { get; set; }
         public String PortName { get; set; }
         public Int32 PinNumber { get; set; }
         public _IOPinMember( MemberInfo memberInfo, IOPinAttribute pinAttribute)
         {
            MemberInfo = memberInfo;
            PinAttribute = pinAttribute;
            // -1 marks a name without trailing digits; such a pin is kept only if its attribute
            // gives a mask.
            PinNumber = -1;
         }
         public void SetValue( IOPort port, Int32 portIndex, UInt64 mask)
         {
            IOPin ioPin = new IOPin( port, portIndex, mask);
            ioPin.Name = MemberInfo.Name;
            if( MemberInfo is FieldInfo)
            {
               ((FieldInfo)MemberInfo).SetValue( port, ioPin);
            }
            else if( MemberInfo is PropertyInfo)
            {
               ((PropertyInfo)MemberInfo).SetValue( port, ioPin, null);
            }
         }

      }

      /// <summary>
      /// Instantiates IOPins that have been declared in subclasses by attributes.
      /// These include the port member name.
      /// </summary>
      private void _InstantiatePinsFromAttributes( )
      {
         // Get all members of IOPin type
         _IOPinMember[] ioPinMembers = _GetIOPinMembers( );

         // Get all port names and assign port numbers to them
         System.Collections.Generic.List<String> portNames = new System.Collections.Generic.List<String>( );
         for( Int32 i = 0; i < ioPinMembers.Length; ++i)
         {
            _IOPinMember ioPinMember = ioPinMembers[i];
            String name = ioPinMember.MemberInfo.Name;
            // A member name is not empty, so the last character always exists.
            if( Char.IsDigit( name, name.Length-1))
            {
               // There is a digit at the end of the name so there may be a port marker here
               // Check if it is a number by trimming all digits from the end of the name and 
               // returning the digits, if the new string length is shorter the name ended in 
               // digits.
               String portName = name.TrimEnd( "0123456789".ToCharArray( ));
               if( portName.Length < name.Length)
               {
                  // Got some digits cut off a portname
                  if( portNames.IndexOf( portName) < 0) portNames.Add( portName);
                  // Digits after the prefix are the pin number, so Pin10 gives prefix "Pin" with
                  // pin 10, not port 1 pin 0. A long digit run can overflow Int32 and throw.
                  Int32 pinNumber = Int32.Parse( name.Substring( portName.Length));
                  ioPinMember.PortName = portName;
                  ioPinMember.PinNumber = pinNumber;
               }
            }
         }

         // Ports are numbered by sorted prefix, not declaration order: with "S" and "P", P is port
         // 0 and S is port 1.
         portNames.Sort( );

         // Assign port number and mask to the pin
         Int32 maxPortIndex = 0;
         foreach( _IOPinMember ioPinMember in ioPinMembers)
         {
            // Port number
            Int32 pinPortIndex;
            if( ioPinMember.PinAttribute != null && 
                ioPinMember.PinAttribute.PortIndex >= 0)
            {
               // Port number is explicitly given in the attribute
               pinPortIndex = ioPinMember.PinAttribute.PortIndex;
            }
            else
            {
               // Port number is derived from the port name
               pinPortIndex = portNames.IndexOf( ioPinMember.PortName);
               // A pin with no numeric suffix and no attribute port goes to port 0.
               if( pinPortIndex < 0) pinPortIndex = 0;
            }

            // Mask
            UInt64 pinMask;
            // An attribute PinNumber also sets Mask, so it takes precedence over the name's
            // digits.
            if( ioPinMember.PinAttribute != null &&
                ioPinMember.PinAttribute.Mask > 0)
            {
               // Mask is explicitly given in the attribute
               pinMask = ioPinMember.PinAttribute.Mask;
            }
            else
            {
               // Mask derived from the pin number (one shifted left by pin number amounts)
               if( ioPinMember.PinNumber < 0 || ioPinMember.PinNumber > 63) continue;
               pinMask = 1ul << ioPinMember.PinNumber;
            }

            // Assign the pin
            ioPinMember.SetValue( this, pinPortIndex, pinMask);

            // Keep track of the highest port index
            maxPortIndex = System.Math.Max( maxPortIndex, pinPortIndex);
         }

         // Initialize the pin specific arrays to have enough space to hold values
         _directions = new UInt64[maxPortIndex+1];
         _outputs = new UInt64[maxPortIndex + 1];
      }

      private _IOPinMember[] _GetIOPinMembers( )
      {
         System.Collections.Generic.List<_IOPinMember> members = 
            new System.Collections.Generic.List<_IOPinMember>( );

         // Find all members of type IOPin
         // Field/property name may end with digits to indicated what port it belongs to
         // Example:
         //  Port 0: IOPin D0, IOPin D1, IOPin D2, IOPin D3, IOPin D4, IOPin D5, IOPin D6, IOPin D7
         //  Port 1: IOPin P10, IOPin P11, IOPin P12, IOPin P13, IOPin P14, IOPin P15, IOPin P16, IOPin P17
         // Or for example
         //  Port 0: IOPin Pin0, IOPin Pin1, IOPin Pin2, IOPin Pin3, IOPin Pin4, IOPin Pin5, IOPin Pin6, IOPin Pin7
         //  Port 1: IOPin Pin10, IOPin Pin11, IOPin Pin12, IOPin Pin13, IOPin Pin14, IOPin Pin15, IOPin Pin16, IOPin Pin17
         // Or
         //  Port 0: IOPin P0, IOPin P1, IOPin P2, IOPin P3, IOPin P4, IOPin P5, IOPin P6, IOPin P7
         //  Port 1: IOPin S0, IOPin S1, IOPin S2, IOPin S3, IOPin S4, IOPin S5, IOPin S6, IOPin S7
         MemberInfo[] memberInfos = GetType().FindMembers( MemberTypes.Field | MemberTypes.Property,
                                                           BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                           Type.FilterName,
                                                           "*");

         for( Int32 i = 0; i < memberInfos.Length; ++i)
         {
            MemberInfo memberInfo = memberInfos[i];
            // Exact type match; members typed as an IOPin subclass are ignored.
            if( (memberInfo is FieldInfo && ((FieldInfo)memberInfo).FieldType == typeof( IOPin)) ||
                (memberInfo is PropertyInfo && ((PropertyInfo)memberInfo).PropertyType == typeof( IOPin)))
            {
               // Found the member, see if a custom attribute is installed
               Object[] attributes = memberInfo.GetCustomAttributes( typeof( IOPinAttribute), false);
               IOPinAttribute pinAttributre = null;
               if( attributes.Length > 0)
               {
                  pinAttributre = (IOPinAttribute)attributes[0];
                  // Skip leaves the member unset and out of port numbering.
                  if( pinAttributre.Skip) continue;
               }

               members.Add( new _IOPinMember( memberInfo, pinAttributre));
            }
         }

         return members.ToArray( );
      }
      #endregion Private classes and methods
   }

   [AttributeUsage( AttributeTargets.Property|AttributeTargets.Field)]
   public class IOPinAttribute : Attribute
   {
      private Int32 _pinNumber;

      public bool Skip { get; set; }
      public Int32 PortIndex { get; set; }
      public UInt64 Mask { get; set; }
      public Int32 PinNumber
      {
         get { return _pinNumber;}
         set
         {
            if( value < 0 || value > 63) throw new ArgumentOutOfRangeException( "value", "Pin number must be between 0 and 63.");
            _pinNumber = value;
            Mask = 1ul << _pinNumber;
         }
      }
      public IOPinAttribute( )
      {
         // -1 means no explicit port; the index then comes from the member name.
         PortIndex = -1;
         // 0 means no explicit mask; the mask then comes from the pin number.
         Mask = 0;
      }
   }
}
