// Stand-in for an Aviosys IP9200 device: a small HTTP server on 127.0.0.1 answering the
// "/Set.cmd?CMD=..." commands the Aviosys driver sends, as a PDU (a number of named power ports)
// or as an I/O block (8 inputs, 8 outputs), keeping the port states it is set to.
//
//   AviosysDevice.exe PORT pdu COUNT [NAME ...]   a PDU; an empty or missing name leaves it unnamed
//   AviosysDevice.exe PORT io [INPUTS]            an I/O block; INPUTS such as 10100000
//   AviosysDevice.exe PORT error                  a device answering "# Error" to every command
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.Aviosys
{
    public class AviosysDevice : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly bool ioBlock;
        private readonly bool error;
        private readonly string[] names;
        private readonly bool[] inputs;
        private readonly bool[] outputs;

        /// <summary>
        /// Output port numbers start here: P60 on a PDU, P61 on an I/O block; inputs are I51 on.
        /// </summary>
        private int OutputBase { get { return ioBlock ? 61 : 60; } }

        private AviosysDevice(int port, bool ioBlock, bool error, string[] names, bool[] inputs, int outputCount)
        {
            this.ioBlock = ioBlock;
            this.error = error;
            this.names = names;
            this.inputs = inputs;
            this.outputs = new bool[outputCount];
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static AviosysDevice Pdu(int port, params string[] names)
        {
            return new AviosysDevice(port, false, false, names, new bool[0], names.Length);
        }

        public static AviosysDevice IoBlock(int port, string inputs)
        {
            return new AviosysDevice(port, true, false, new string[0], inputs.PadRight(8, '0').Select(c => c == '1').ToArray(), 8);
        }

        public static AviosysDevice Failing(int port)
        {
            return new AviosysDevice(port, false, true, new string[0], new bool[0], 0);
        }

        public bool Output(int index)
        {
            lock (outputs)
            {
                return outputs[index];
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string query = context.Request.RawUrl;
                    string command = query.Contains("CMD=") ? query.Substring(query.IndexOf("CMD=") + 4) : string.Empty;
                    byte[] reply = Encoding.ASCII.GetBytes("<html>" + Answer(Uri.UnescapeDataString(command)) + "</html>");
                    context.Response.ContentType = "text/html";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The device was switched off while answering.
                }
            }
        }

        private string Answer(string command)
        {
            if (error)
            {
                return "# Error: the device is busy";
            }
            if (command == "GetPowerNum")
            {
                return ioBlock ? "HTTPCMD_UNKNOWPIN" : outputs.Length.ToString();
            }
            if (command == "GetPower")
            {
                return PowerStates();
            }
            if (command == "GetIo")
            {
                return string.Join(",", inputs.Select((on, i) => "I" + (51 + i) + "=" + (on ? 1 : 0)));
            }
            if (command.StartsWith("SetPower+P"))
            {
                // SetPower+P62=1 switches the port and answers with every port's state.
                string[] parts = command.Substring(10).Split('=');
                int index = int.Parse(parts[0]) - OutputBase;
                lock (outputs)
                {
                    outputs[index] = parts[1] == "1";
                }
                return PowerStates();
            }
            if (command.StartsWith("GetPortName") && command.Length == 12)
            {
                int index = command[11] - 'A';
                string name = index < names.Length ? names[index] : string.Empty;
                return "PortName" + command[11] + " = \"" + name + "\"";
            }
            return "HTTPCMD_UNKNOWN";
        }

        private string PowerStates()
        {
            lock (outputs)
            {
                return string.Join(",", outputs.Select((on, i) => "P" + (OutputBase + i) + "=" + (on ? 1 : 0)));
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("AviosysDevice.exe PORT pdu COUNT [NAME ...] | PORT io [INPUTS] | PORT error");
                return 1;
            }
            int port = int.Parse(args[0]);
            AviosysDevice device;
            switch (args[1])
            {
                case "pdu":
                    string[] names = new string[int.Parse(args[2])];
                    for (int i = 0; i < names.Length; i++)
                    {
                        names[i] = i + 3 < args.Length ? args[i + 3] : string.Empty;
                    }
                    device = Pdu(port, names);
                    break;
                case "io":
                    device = IoBlock(port, args.Length > 2 ? args[2] : string.Empty);
                    break;
                default:
                    device = Failing(port);
                    break;
            }
            Console.WriteLine("Aviosys device stand-in on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
            GC.KeepAlive(device);
            return 0;
        }
    }
}
