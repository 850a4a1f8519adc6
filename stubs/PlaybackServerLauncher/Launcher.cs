// Stand-in for COM activation of StubServerClass, which Mono cannot do: registers
// StubServerStandIn as the object Mono creates for StubServerClass, then runs the playback
// server's own Main in this process, so it reads this command line ("/s N") unchanged.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using ICATCHERWEBSERVERLib;

namespace Stubs.PlaybackServerLauncher
{
    static class Launcher
    {
        static void Main()
        {
            StubServerStandIn standIn = new StubServerStandIn();
            Hashtable factories = (Hashtable)typeof(ExtensibleClassFactory)
                .GetField("hashtable", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            factories[typeof(StubServerClass)] = new ObjectCreationDelegate(aggregator => Marshal.GetIUnknownForObject(standIn));

            MethodInfo main = typeof(dorraNo.Console.Playback.Server.Program).Assembly.EntryPoint;
            main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
        }
    }
}
