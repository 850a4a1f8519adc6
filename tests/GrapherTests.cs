using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dorraNo.Console.Grapher;
using dorraNo.Console.Grapher.DataSource;
using dorraNo.Console.Grapher.Viewer;
using Xunit;
using ZedGraph;

namespace dorraNo.Tests
{
    public class GrapherTests
    {
        private static readonly DateTime Jan2 = new DateTime(2026, 1, 2);

        /// <summary>
        /// Writes the data folder the tests' config names, as the console logs it.
        /// </summary>
        static GrapherTests()
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "grapher-data");
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Write(data, "io/names.txt", "5\tonoff\tPump", "6\tvalue\tTank level");
            Write(data, "io/5/20260102.txt", "01:00:00\t1", "03:00:00\t0", "05:30:00\t1");
            Write(data, "io/5/20260104.txt", "12:00:00\t0");
            // The lines are out of time order; ReadValues must return them sorted, with 00:30
            // before 13:15.
            Write(data, "io/6/20260102.txt", "13:15:00\t4", "00:30:00\t2.5");
            Write(data, "io/6/20260103.txt", "08:00:00\t1");
            // Power usage has no names entry, so its Id is empty.
            Write(data, "power/20260103.txt", "10:00:00\t30", "11:00:00\t40");
            Write(data, "tripwire/names.txt", "4-2\tGate");
            Write(data, "tripwire/4-2/20260102.txt", "09:00:00\t3", "10:00:00\t5");
        }

        private static void Write(string data, string file, params string[] lines)
        {
            string path = Path.Combine(data, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        private static IGraphDataSource Source(string name)
        {
            // Single throws if no source, or more than one, has this display name.
            return new IODeviceEnum().EnumSources().Concat(new TripwireCounterEnum().EnumSources()).Single(source => source.Name == name);
        }

        [Fact]
        public void TheGroupsListTheLoggedSources()
        {
            Assert.Equal("I/O devices", new IODeviceEnum().GroupName);
            // Power usage has an empty Id, hence the leading space.
            Assert.Equal(new[] { "5 Pump OnOffBinary", "6 Tank level Value", " Power usage Value" },
                new IODeviceEnum().EnumSources().Select(source => source.Id + " " + source.Name + " " + source.Type));
            Assert.Equal(new[] { "4-2 Gate" }, new TripwireCounterEnum().EnumSources().Select(source => source.Id + " " + source.Name));
        }

        [Fact]
        public void ASourceReadsItsDaysFilesForADateRange()
        {
            IGraphDataSource tank = Source("Tank level");
            Assert.Equal(new[] { Jan2, Jan2.AddDays(1) }, tank.AvailableDates);
            Assert.Equal(new[] { Jan2.AddMinutes(30), Jan2.AddHours(13.25), Jan2.AddDays(1).AddHours(8) }, tank.ReadValues(Jan2, Jan2.AddDays(1)).Select(v => v.Key));
            Assert.Equal(new[] { 2.5, 4, 1 }, tank.ReadValues(Jan2, Jan2.AddDays(1)).Select(v => v.Value));
            Assert.Empty(tank.ReadValues(Jan2.AddDays(3), Jan2.AddDays(5)));
            Assert.Equal(new[] { 30.0, 40.0 }, Source("Power usage").ReadValues(Jan2, Jan2.AddDays(2)).Select(v => v.Value));
            // A range with the same start and end date covers that whole day.
            Assert.Equal(new[] { 3.0, 5.0 }, Source("Gate").ReadValues(Jan2, Jan2).Select(v => v.Value));
            // Available dates come from the day file names: Jan 2 and Jan 4 for Pump.
            Assert.Equal(new[] { Jan2, Jan2.AddDays(2) }, Source("Pump").AvailableDates);
        }

        [Fact]
        public void ASeriesDrawsLoggedValuesAsLinesAndDailySumsAsBars()
        {
            GraphPane pane = new GraphPane();
            GraphSeries tank = new GraphSeries(pane, Source("Tank level"));
            tank.SetAggregation(Aggregate.None, AggregatePeriod.Hour);
            tank.SetDates(Jan2, Jan2.AddDays(1));
            CurveItem line = Assert.IsType<LineItem>(Assert.Single(pane.CurveList));
            Assert.Equal(3, line.Points.Count);
            // X values are OLE Automation dates. 13.25 hours is 13:15, compared to 6 decimal
            // places.
            Assert.Equal(Jan2.AddHours(13.25).ToOADate(), line.Points[1].X, 6);
            Assert.False(line.IsY2Axis);

            tank.SetAggregation(Aggregate.Sum, AggregatePeriod.Day);
            tank.SetDates(Jan2, Jan2.AddDays(1));
            CurveItem bars = Assert.IsType<BarItem>(Assert.Single(pane.CurveList));
            // Daily sums are 2.5+4=6.5 for Jan 2 and 1 for Jan 3. Each bar is placed at noon of
            // its day.
            Assert.Equal(new[] { 6.5, 1 }, Enumerable.Range(0, bars.Points.Count).Select(i => bars.Points[i].Y));
            Assert.Equal(Jan2.AddHours(12).ToOADate(), bars.Points[0].X, 6);

            GraphSeries pump = new GraphSeries(pane, Source("Pump"));
            pump.SetDates(Jan2, Jan2);
            // The on/off source goes on the Y2 axis. Colour indexes are handed out in creation
            // order, and a disposed series frees its index: Gate reuses tank's 0.
            Assert.True(pump.Curve.IsY2Axis);
            Assert.Equal(new[] { 0, 1 }, new[] { tank.ColourIndex, pump.ColourIndex });

            tank.Dispose();
            Assert.Same(pump.Curve, Assert.Single(pane.CurveList));
            Assert.Equal(0, new GraphSeries(pane, Source("Gate")).ColourIndex);
        }

        private static T Field<T>(GraphView view, string name)
        {
            // Private fields are reached by name through reflection, so renaming them in GraphView
            // breaks these tests.
            return (T)typeof(GraphView).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
        }

        private static TreeNode Node(GraphView view, string name)
        {
            // Group nodes and their children are both searched.
            return Field<TreeView>(view, "sourceList").Nodes.Cast<TreeNode>().SelectMany(group => group.Nodes.Cast<TreeNode>().Concat(new[] { group })).Single(node => node.Text == name);
        }

        [Fact]
        public void TheWindowPlotsTickedSourcesOverTheChosenPeriod()
        {
            Gui.Run(() =>
            {
                // LoadGraphSources is static. It is cleared before and after the test so other
                // tests start with it empty. Source "6" is preloaded and ticked on open.
                Program.LoadGraphSources.Clear();
                Program.LoadGraphSources.Add(new GraphInfo(typeof(IODeviceDataLog), "6"));
                using (GraphView view = new GraphView())
                {
                    view.WindowState = FormWindowState.Normal;
                    view.Show();
                    Application.DoEvents();
                    GraphPane pane = Field<ZedGraphControl>(view, "graph").GraphPane;
                    Dictionary<IGraphDataSource, GraphSeries> series = Field<Dictionary<IGraphDataSource, GraphSeries>>(view, "seriesItems");
                    Assert.True(Node(view, "Tank level").Checked);
                    Assert.Equal("colour0", Node(view, "Tank level").ImageKey);
                    Assert.Single(series);

                    DateTimePicker end = Field<DateTimePicker>(view, "datePicker");
                    ComboBox period = Field<ComboBox>(view, "datePeriod");
                    end.Value = Jan2.AddDays(1);
                    // With the end at Jan 3, index 1 starts 6 days earlier and index 3 starts 30
                    // days earlier. Index 4 takes its end from datePicker2, and switching back to
                    // index 0 keeps the start at Jan 3.
                    period.SelectedIndex = 1;
                    Assert.Equal(Jan2.AddDays(-5), Field<DateTime>(view, "startDate"));
                    Assert.Equal(Jan2.AddDays(1), Field<DateTime>(view, "endDate"));
                    Assert.Equal(Jan2.AddDays(-5).ToOADate(), pane.XAxis.Scale.Min);
                    Assert.Equal(3, Assert.Single(pane.CurveList).Points.Count);
                    period.SelectedIndex = 3;
                    Assert.Equal(Jan2.AddDays(-29), Field<DateTime>(view, "startDate"));
                    period.SelectedIndex = 4;
                    Field<DateTimePicker>(view, "datePicker2").Value = Jan2.AddDays(4);
                    Assert.Equal(Jan2.AddDays(1), Field<DateTime>(view, "startDate"));
                    Assert.Equal(Jan2.AddDays(4), Field<DateTime>(view, "endDate"));
                    period.SelectedIndex = 0;
                    Assert.Equal(Jan2.AddDays(1), Field<DateTime>(view, "startDate"));

                    Node(view, "Pump").Checked = true;
                    Assert.True(pane.Y2Axis.IsVisible);
                    // The bolded dates are each ticked source's dates concatenated, with
                    // duplicates kept: Jan 2 appears twice.
                    Assert.Equal(new[] { Jan2, Jan2.AddDays(1), Jan2, Jan2.AddDays(2) }, Field<DateTimePicker>(view, "datePicker").GetType().GetProperty("BoldedDates").GetValue(end));
                    Node(view, "Pump").Checked = false;
                    Assert.False(pane.Y2Axis.IsVisible);
                    Assert.Single(series);

                    Field<RadioButton>(view, "styleBar").Checked = true;
                    BarItem bars = Assert.IsType<BarItem>(Assert.Single(pane.CurveList));
                    // The point text is the source name, the day and the value. With the start at
                    // Jan 3, the first bar is Jan 3 with a value of 1.
                    Assert.Equal("Tank level, 2026-01-03, 1", typeof(GraphView).GetMethod("graph_PointValueEvent", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(view, new object[] { null, pane, bars, 0 }));
                    Field<RadioButton>(view, "styleLine").Checked = true;
                    Assert.IsType<LineItem>(Assert.Single(pane.CurveList));

                    // Ticking a group node ticks its children, which adds Gate as a second series.
                    Node(view, "Tripwire counters").Checked = true;
                    Assert.True(Node(view, "Gate").Checked);
                    Assert.Equal(2, series.Count);
                    view.Close();
                }
                Program.LoadGraphSources.Clear();
            });
        }

        private static string RunGrapher(string arguments, out int exitCode)
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GrapherHost.exe");
            // The current process's executable is started with the host path as its first
            // argument. Output is read to the end before waiting, so a full pipe cannot block the
            // child.
            ProcessStartInfo start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "\"" + host + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Theory]
        [InlineData("/i", "Message: You need to specify an I/O device ID.")]
        [InlineData("/p /t 3", "Message: You need to specify an feed ID and counter index.")]
        [InlineData("/c", "Message: You need to specify a console window handle.")]
        [InlineData("/?", "Message: Grapher.exe [/i deviceid] [/p] [/t feedid counter] [/c hwnd]")]
        [InlineData("/x", "Message: Invalid parameter: /x")]
        public void ABadSwitchShowsItsMessage(string arguments, string message)
        {
            int exitCode;
            Assert.Contains(message, RunGrapher(arguments, out exitCode));
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void AWindowPositionTakesItsSizeFromARect()
        {
            // The memory holds four ints, left, top, right and bottom. 10,20,110,220 gives a size
            // of 100x200. It is freed before the assertions, so the values must be read in the
            // constructor.
            IntPtr rect = System.Runtime.InteropServices.Marshal.AllocHGlobal(16);
            System.Runtime.InteropServices.Marshal.Copy(new[] { 10, 20, 110, 220 }, 0, rect, 4);
            dorraNo.Utils.WindowPosition position = new dorraNo.Utils.WindowPosition(rect);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(rect);
            Assert.Equal(new System.Drawing.Rectangle(10, 20, 100, 200), new System.Drawing.Rectangle(position.Location, position.Size));
        }

        [Fact]
        public void TheSwitchesChooseTheSourcesToTick()
        {
            int exitCode;
            // "-t" is taken like "/t". /p adds power usage with an empty Id, so that line ends
            // after the type name. CRs are removed to compare regardless of line endings.
            string output = RunGrapher("/i 6 /p -t 4 2", out exitCode);
            Assert.Equal(0, exitCode);
            Assert.Contains("Source: IODeviceDataLog 6", output);
            Assert.Contains("Source: IODevicePowerUsage \n", output.Replace("\r", ""));
            Assert.Contains("Source: TripwireCounterExport 4-2", output);
        }
    }
}
