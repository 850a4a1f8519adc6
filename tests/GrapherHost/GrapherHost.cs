using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace dorraNo.Tests
{
    /// <summary>
    /// Runs the Grapher's own Main with this process's command line, closing each window it
    /// opens: a message box's text is printed, and after Main the sources its switches chose.
    /// </summary>
    static class GrapherHost
    {
        static int Main()
        {
            Timer closer = new Timer() { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null)
                    {
                        System.Console.WriteLine("Message: " + text.GetValue(form));
                    }
                    form.Close();
                }
            };
            closer.Start();

            Assembly grapher = typeof(dorraNo.Console.Grapher.GraphSeries).Assembly;
            int result = (int)grapher.EntryPoint.Invoke(null, null);
            foreach (object source in (System.Collections.IEnumerable)grapher.GetType("dorraNo.Console.Grapher.Viewer.Program").GetField("LoadGraphSources").GetValue(null))
            {
                Type type = (Type)source.GetType().GetField("DataSourceType").GetValue(source);
                System.Console.WriteLine("Source: " + type.Name + " " + source.GetType().GetField("Id").GetValue(source));
            }
            return result;
        }
    }
}
