/*
 * Reads the command line into a session index and a logging level, then builds a SessionHandler
 * for that index and runs it. ProcessCommandLine fills the static fields before Main uses them.
 * Any exception from parsing, setup or the run is logged as an error instead of ending the
 * process.
 */
using System;
using dorraNo.Utils;
using System.Net.Sockets;

namespace dorraNo.Console.Playback.Server
{
    public class Program
    {
        /// <summary>
        /// Zero means no index was given, and ProcessCommandLine rejects it.
        /// </summary>
        private static int sessionID = 0;

        public enum LoggingLevels { None, Verbose, Debug };
        /// <summary>
        /// Set by the -v or -d flags; if both are given, the later one wins.
        /// </summary>
        public static LoggingLevels LogLevel = LoggingLevels.None;

        /// <summary>
        /// Start the server
        /// </summary>
        static void Main()
        {
			try
			{
				if (!ProcessCommandLine()) return;
				SessionHandler session = new SessionHandler(sessionID);
				session.Run();
			}
			catch (Exception ex)
			{
				Logging.LogEntry("Error in web playback session: " + ex.Message,
					LogFeatures.All, LogStatus.Error);
			}
        }

        /// <summary>
		/// Process the command line parameters.
        /// </summary>
        static bool ProcessCommandLine()
        {
            string[] commandString = CommandLine.ParseCommand(Environment.CommandLine);

            // Index 0 is skipped because Environment.CommandLine starts with the program path.
            for (int i = 1; i < commandString.Length; i++)
            {
                switch (commandString[i])
                {
                    case "":
                        break;

                    case "/s":
                    case "-s":
                        // This catches "-s" given as the last argument, with no value after it.
                        if (commandString.Length <= i + 1)
                        {
                            System.Console.WriteLine("You need to specify a session index.");
                            return false;    
                        }
                        // For "/s 3" this sets 3, and i++ skips the value. A non-numeric value
                        // throws, and Main logs it.
                        sessionID = Int32.Parse(commandString[i + 1]);
                        i++;
                        break;

                    case "/v":
                    case "-v":
                        LogLevel = LoggingLevels.Verbose;
                        break;
                        
                    case "/d":
                    case "-d":
                        LogLevel = LoggingLevels.Debug;
                        break;
                        
                    case "/?":
                    case "-?":
                        System.Console.WriteLine("PlaybackServer.exe /s index");
                        return false;

                    default:
                        System.Console.WriteLine("Invalid parameter: " + commandString[i]);
                        return false;
                }
            }

            // This also rejects an explicit "/s 0".
            if (sessionID == 0)
            {
                System.Console.WriteLine("You need to specify a session index.");
                return false;
            }

            return true;
        }
    }
}
