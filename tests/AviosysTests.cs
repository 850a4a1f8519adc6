using System;
using System.Linq;
using dorraNo.IO;
using dorraNo.IO.Aviosys;
using ICIO;
using Stubs.Aviosys;
using Xunit;

namespace dorraNo.Tests
{
    public class AviosysTests
    {
        /// <summary>
        /// The plugin's device string is "host:port". Connect goes through the IODevice interface,
        /// so errors arrive wrapped.
        /// </summary>
        private static IODevice Connect(int port)
        {
            IODevice plugin = new COMInterface();
            plugin.Connect("127.0.0.1:" + port);
            return plugin;
        }

        [Fact]
        public void APduHasNamedAndDefaultOutputPortsFromIndexZero()
        {
            int port = Net.FreePort();
            using (AviosysDevice.Pdu(port, "Lamp", "", "Fan"))
            {
                IODevice plugin = Connect(port);
                Assert.Equal(3, plugin.Ports);
                // An empty name falls back to "Port N", numbered from 1 while indexes start at 0,
                // so index 1 reads "Port 2".
                Assert.Equal(new[] { "Lamp", "Port 2", "Fan" }, Enumerable.Range(0, 3).Select(plugin.get_PortName));
                Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(IOPortDirection.IODirectionInputOutput, plugin.get_PortDirection(i)));
                Assert.Equal(VBA.VbVarType.vbBoolean, plugin.get_PortType(0));
                Assert.Throws<IOItemNotFoundException>(() => plugin.get_PortName(3));
            }
        }

        [Fact]
        public void AnIoBlockHasEightInputsThenEightOutputs()
        {
            int port = Net.FreePort();
            using (AviosysDevice.IoBlock(port, "0"))
            {
                Aviosys9200Device device = new Aviosys9200Device("http://127.0.0.1:" + port + "/");
                Assert.Equal(AviosysDeviceType.IoBlock, device.Type);
                Assert.Equal("Aviosys I/O block at 127.0.0.1", ((IController)device).Name);
                IDevices devices = ((IController)device).Devices;
                // Devices are keyed by 1-based strings: "1" to "8" are inputs and "9" to "16" are
                // outputs. Plugin port 8 is the first output and port 15 is "Output 8".
                Assert.Equal(16, devices.Count);
                Assert.Equal("Input 1", devices["1"].Name);
                Assert.Equal(DeviceType.DeviceTypeInput, devices["8"].Type);
                Assert.Equal("Output 1", devices["9"].Name);
                Assert.Equal(DeviceType.DeviceTypeOutput, devices["16"].Type);

                IODevice plugin = Connect(port);
                Assert.Equal(IOPortDirection.IODirectionInput, plugin.get_PortDirection(7));
                Assert.Equal(IOPortDirection.IODirectionInputOutput, plugin.get_PortDirection(8));
                Assert.Equal("Output 8", plugin.get_PortName(15));
            }
        }

        [Fact]
        public void InputStatesArriveAfterAPoll()
        {
            int port = Net.FreePort();
            using (AviosysDevice.IoBlock(port, "10100001"))
            {
                IODevice plugin = Connect(port);
                // Before the first background poll every input reads false. Character i of the
                // state string is input i.
                Assert.False((bool)plugin.get_PortValue(0));
                Assert.True(Net.WaitFor(() => (bool)plugin.get_PortValue(0)));
                Assert.Equal(new[] { true, false, true, false, false, false, false, true },
                    Enumerable.Range(0, 8).Select(i => (bool)plugin.get_PortValue(i)));
            }
        }

        [Fact]
        public void SwitchingAnOutputHoldsThePendingValueAndSetsTheDevice()
        {
            int port = Net.FreePort();
            using (AviosysDevice device = AviosysDevice.IoBlock(port, ""))
            {
                IODevice plugin = Connect(port);
                // Plugin port 9 is device output 1, because ports 8 to 15 map to outputs 0 to 7.
                // Reading back returns the pending value before the device confirms it.
                plugin.set_PortValue(9, true);
                Assert.True((bool)plugin.get_PortValue(9));
                Assert.True(Net.WaitFor(() => device.Output(1)));
                Assert.False(device.Output(0));
                Assert.True((bool)plugin.get_PortValue(9));
            }
        }

        [Fact]
        public void AnInputCannotBeSet()
        {
            int port = Net.FreePort();
            using (AviosysDevice.IoBlock(port, ""))
            {
                IODevice plugin = Connect(port);
                Assert.Throws<IODeviceReadOnlyException>(() => plugin.set_PortValue(0, true));
            }
        }

        [Fact]
        public void ADeviceReportingAnErrorFailsToConnect()
        {
            int port = Net.FreePort();
            using (AviosysDevice.Failing(port))
            {
                // Constructing the device directly throws the connection exception itself. Through
                // Connect it arrives as an InnerException.
                IOSystemConnectionException error = Assert.Throws<IOSystemConnectionException>(() => new Aviosys9200Device("http://127.0.0.1:" + port));
                Assert.StartsWith("# Error", error.Message);
                Exception wrapped = Assert.ThrowsAny<Exception>(() => Connect(port));
                Assert.IsType<IOSystemConnectionException>(wrapped.InnerException);
            }
        }

        [Fact]
        public void ADeviceStringWithACommaIsRejected()
        {
            Exception error = Assert.ThrowsAny<Exception>(() => new COMInterface().Connect("127.0.0.1:80,extra"));
            Assert.IsType<ArgumentException>(error.InnerException);
        }

        [Fact]
        public void AClientErrorIsRethrownOnceOnTheNextCall()
        {
            int port = Net.FreePort();
            AviosysDevice device = AviosysDevice.Pdu(port, "A", "B");
            IODevice plugin = Connect(port);
            // Names are read while the device is still up. After it is gone, the first set only
            // queues the failure, and the sleep lets the background send fail. The next call
            // rethrows the failure, and the call after it succeeds.
            plugin.get_PortName(0);
            plugin.get_PortName(1);
            device.Dispose();

            plugin.set_PortValue(0, true);
            System.Threading.Thread.Sleep(2000);
            Assert.ThrowsAny<Exception>(() => plugin.set_PortValue(1, true));
            plugin.get_PortValue(1);
        }
    }
}
