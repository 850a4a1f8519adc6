// Stand-in for the console's loading of an ICIO plug-in: loads the plug-in's COMInterface as the
// console would, connects it to a device string, prints each port, switches one output and prints
// it again once the device has answered.
//
//   IOHost.exe DEVICESTRING PORTINDEX [0|1]
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ICIO;

namespace Stubs.IOHost
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("IOHost.exe DEVICESTRING PORTINDEX [0|1]");
                return 1;
            }

            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dorraNo.IO.Aviosys.dll"));
            IODevice device = (IODevice)Activator.CreateInstance(plugin.GetType("dorraNo.IO.Aviosys.COMInterface"));
            device.Connect(args[0]);

            // Names first: the driver asks the device for each name, which it cannot do while a
            // poll of the port states is under way.
            for (int i = 0; i < device.Ports; i++)
            {
                device.get_PortName(i);
            }
            // A read starts a poll of its direction, at most one a second and only while no other
            // request is in flight. One input and one output are read, each poll given time to
            // finish, so the listing shows the device's states.
            device.get_PortValue(0);
            Thread.Sleep(500);
            device.get_PortValue(device.Ports - 1);
            Thread.Sleep(500);
            for (int i = 0; i < device.Ports; i++)
            {
                Console.WriteLine(i + ": " + device.get_PortName(i) + ", " + device.get_PortDirection(i) + ", " + device.get_PortType(i) + " = " + device.get_PortValue(i));
            }

            int port = int.Parse(args[1]);
            bool value = args.Length > 2 ? args[2] == "1" : !(bool)device.get_PortValue(port);
            device.set_PortValue(port, value);
            Console.WriteLine("Set " + device.get_PortName(port) + " to " + value);
            Thread.Sleep(1500);
            Console.WriteLine(port + ": " + device.get_PortName(port) + " = " + device.get_PortValue(port));
            // That read started a poll: it finishes before the device is let go and the host exits.
            Thread.Sleep(500);
            device.Disconnect();
            return 0;
        }
    }
}
