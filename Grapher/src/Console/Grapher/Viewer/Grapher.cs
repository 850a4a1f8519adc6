/*
 * Reads the process command line into a static list of graph source descriptors and an optional
 * console window handle, then runs the Windows Forms message loop with a GraphView. Main applies
 * the visual-style settings first, then parses arguments. When parsing fails, it returns exit code
 * 1 and no form is created. GraphInfo pairs a data source type with an id string.
 */
using System;
using System.Collections.Generic;
using dorraNo.Console.Grapher.DataSource;
using dorraNo.Utils;

namespace dorraNo.Console.Grapher.Viewer {
	static class Program {
		/// <summary>
		/// Entries keep command-line order, and repeating a switch adds another entry.
		/// </summary>
		public static List<GraphInfo> LoadGraphSources = new List<GraphInfo>();
		public static IntPtr ConsoleHandle = IntPtr.Zero;

		[STAThread]
		public static Int32 Main() {
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

			// Both a bad argument and /? return false here, so /? also exits with 1.
			if ( !ProcessCommandLine() ) {
				return 1;
			}

			System.Windows.Forms.Application.Run(new GraphView());
			return 0;
		}



		private static bool ProcessCommandLine() {
			String[] args = CommandLine.ParseCommand(Environment.CommandLine);
			// Index 0 is skipped because Environment.CommandLine begins with the program path.
			for ( int i = 1; i < args.Length; i++ ) {
				String s = args[i];
				switch ( s ) {
					// Empty words, such as the one a trailing space leaves after splitting, are
					// ignored.
					case "": break;
					case "/i": case "-i":
						if ( args.Length <= i + 1 ) {
							System.Windows.Forms.MessageBox.Show("You need to specify an I/O device ID.");
							return false;
						}
						LoadGraphSources.Add(new GraphInfo(typeof(IODeviceDataLog), args[i + 1]));
						i++;
						continue;
					case "/p": case "-p":
						LoadGraphSources.Add(new GraphInfo(typeof(IODevicePowerUsage)));
						continue;
					case "/t": case "-t":
						if ( args.Length <= i + 2 ) {
							System.Windows.Forms.MessageBox.Show("You need to specify an feed ID and counter index.");
							return false;
						}

						// The two values are joined with a hyphen, so "/t 7 2" gives the id "7-2".
						LoadGraphSources.Add(new GraphInfo(typeof(TripwireCounterExport), args[i + 1] + "-" + args[i + 2]));
						i += 2;
						continue;
					case "/c": case "-c":
						if ( args.Length <= i + 1 ) {
							System.Windows.Forms.MessageBox.Show("You need to specify a console window handle.");
							return false;
						}
						int handle;
						// The handle must parse as a decimal Int32 and is then widened to IntPtr.
						if ( !Int32.TryParse(args[i + 1], out handle) ) {
							System.Windows.Forms.MessageBox.Show("You need to specify a console window handle.");
							return false;
						}
						ConsoleHandle = (IntPtr) handle;
						i++;
						continue;
					case "/?": case "-?":
						System.Windows.Forms.MessageBox.Show("Grapher.exe [/i deviceid] [/p] [/t feedid counter] [/c hwnd]");
						return false;
					default:
						System.Windows.Forms.MessageBox.Show("Invalid parameter: " + s);
						return false;
				}
			}

			return true;
		}
	}

	struct GraphInfo {
		public readonly Type DataSourceType;
		public readonly String Id;

		/// <summary>
		/// The id defaults to String.Empty for sources that need none.
		/// </summary>
		public GraphInfo(Type dataSourceType)
			: this(dataSourceType, String.Empty) {
		}

		public GraphInfo(Type dataSourceType, String id) {
			this.DataSourceType = dataSourceType;
			this.Id = id;
		}
	}
}
