using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace dorraNo.Tests
{
    /// <summary>
    /// The tests' one WinForms thread, running a message loop as a program's UI thread does.
    /// Mono's WindowsFormsSynchronizationContext sends everything to the thread that first used
    /// it, so every test that makes windows or runs Remote runs its body here.
    /// </summary>
    static class Gui
    {
        private static readonly Control invoker;

        static Gui()
        {
            using (ManualResetEvent ready = new ManualResetEvent(false))
            {
                Control created = null;
                Thread thread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    created = new Control();
                    created.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                invoker = created;
            }
        }

        public static void Run(Action body)
        {
            Exception error = null;
            invoker.Invoke((MethodInvoker)(() =>
            {
                try { body(); }
                catch (Exception ex) { error = ex; }
            }));
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Runs the message loop until the condition holds or the seconds pass.
        /// </summary>
        public static bool Pump(Func<bool> condition, int seconds = 15)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > deadline) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
