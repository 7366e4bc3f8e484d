/*
 * Checks that both ComPorts listings return exactly the names SerialPort reports, in the same
 * order, when none of them need changing.
 */
using System.IO.Ports;
using Xunit;

namespace Cyreza.EllaNor.Tests
{
   public class ComPortsTests
   {
      [Fact]
      public void NamesThatAreNotComNamesComeBackUnchanged( )
      {
         string[] names = SerialPort.GetPortNames( );
         Assert.Equal( names, ComPorts.GetList( ));
         Assert.Equal( names, ComPorts.GetValidatedList( ));
      }
   }
}
