using System;
using System.IO;
using System.IO.Ports;
using Cyreza.EllaNor;
using Cyreza.EllaNor.YModem;

// No arguments: list the serial ports. PORT FILE: send FILE over PORT with YMODEM.
if (args.Length < 2)
{
   foreach (string name in ComPorts.GetValidatedList( ))
   {
      Console.WriteLine( name);
   }
   return;
}

string fileName = Path.GetFileName( args[1]);
byte[] bytes = File.ReadAllBytes( args[1]);
using (SerialPort port = new SerialPort( args[0], 115200))
{
   port.Open( );
   YModem.SendFile( port.BaseStream, fileName, bytes, File.GetLastWriteTimeUtc( args[1]));
}
Console.WriteLine( "Sent {0}, {1} bytes, over {2}.", fileName, bytes.Length, args[0]);
