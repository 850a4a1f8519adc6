/*
 * Bolds individual calendar days in a date picker: it turns on the day-state style for the
 * drop-down month calendar, and answers each day-state request from its BoldedDates array through
 * a pinned buffer. GraphView lists data sources as a checkable tree. Checking a source creates a
 * GraphSeries on the shared ZedGraph pane and loads it for the current date range. The period,
 * date pickers and style buttons reload every loaded series and rescale the time axis, and the
 * dates that loaded sources have available are fed back into both pickers as bold days.
 * WindowPosition and DragWindow are small window helpers built on Win32 layouts and messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ZedGraph;

using dorraNo.Utils;

using dorraNo.Console.Grapher;
using dorraNo.Console.Grapher.DataSource;
using dorraNo.Console.Grapher.Viewer;

namespace dorraNo.Utils
{
    // rubbish class to fix the issue that windows forms DateTimePickers can only
    // bold by month, using a weird combination of syscalls
    class DateTimePickerHighlight : System.Windows.Forms.DateTimePicker
    {
        #region Interop declares

        /// <summary>
        /// Same field order and 16-bit width as the Win32 SYSTEMTIME, so it can be read straight
        /// from notification memory.
        /// </summary>
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;

            /// <summary>
            /// The DateTime constructor throws if any field is out of range; wDayOfWeek is ignored
            /// because DateTime derives it.
            /// </summary>
            public System.DateTime ToDateTime()
            {
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
            }
        }

        /// <summary>
        /// Common header at the start of every WM_NOTIFY payload; code identifies the notification.
        /// </summary>
        private struct NMHDR
        {
            public System.IntPtr hwndFrom;
            public System.IntPtr idFrom;
            public uint code;
        }

        /// <summary>
        /// The month calendar fills stStart and cDayState and expects prgDayState to point at
        /// cDayState 32-bit masks, one per month, with bit n meaning day n+1 is bold.
        /// </summary>
        private struct NMDAYSTATE
        {
            public NMHDR nmhdr;
            public SYSTEMTIME stStart;
            public int cDayState;
            public System.IntPtr prgDayState;
        }

        const int WM_NOTIFY = 0x004E;
        const int WM_USER = 0x0400;
        const int WM_REFLECT = 0x2000;

        const int MCS_DAYSTATE = 1;

        const uint MCN_FIRST = 0xFFFFFD12;
        /// <summary>
        /// Month calendar notification asking the owner which days of the visible months to draw
        /// bold.
        /// </summary>
        const uint MCN_GETDAYSTATE = MCN_FIRST + 3;

        const uint DTN_FIRST = 0xFFFFFD08;
        /// <summary>
        /// Sent when the picker opens its drop-down calendar.
        /// </summary>
        const uint DTN_DROPDOWN = DTN_FIRST + 6;

        const int DTM_FIRST = 0x1000;
        const int DTM_GETMONTHCAL = (DTM_FIRST + 8);
        /// <summary>
        /// DTM_SETMCSTYLE and DTM_GETMCSTYLE read and set the style the picker gives its drop-down
        /// month calendar.
        /// </summary>
        const int DTM_SETMCSTYLE = (DTM_FIRST + 11);
        const int DTM_GETMCSTYLE = (DTM_FIRST + 12);

        const int GWL_STYLE = -16;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);
        #endregion Interop declares

        #region Calendar day state functionality

        /// <summary>
        /// One mask per month slot; filled fresh for every day-state request and handed to the
        /// calendar by address.
        /// </summary>
        private uint[] dayStates = new uint[3];
        /// <summary>
        /// Keeps dayStates at a fixed address so the pointer written into the notification stays
        /// valid while the calendar reads it; freed in Dispose.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle dayStatesPin;

        /// <summary>
        /// Dates compared exactly against midnight values when building masks, so an entry carrying
        /// a time of day never matches.
        /// </summary>
        private System.DateTime[] boldedDates = new DateTime[0];

        public System.DateTime[] BoldedDates
        {
            get { return boldedDates; }
            set { boldedDates = value; }
        }

        public void AddBoldedDate(System.DateTime date)
        {
            throw new Exception("Not yet supported.");
        }

        /// <summary>
        /// Replaces the array rather than clearing it, so arrays already handed out are unaffected.
        /// </summary>
        public void RemoveAllBoldedDates()
        {
            boldedDates = new DateTime[0];
        }

        public void RemoveBoldedDate(System.DateTime date)
        {
            throw new Exception("Not yet supported.");
        }
        #endregion Calendar day state functionality

        public DateTimePickerHighlight()
        {
            // Pinned for the object's whole lifetime because the same buffer answers every
            // request.
            dayStatesPin = System.Runtime.InteropServices.GCHandle.Alloc(dayStates, System.Runtime.InteropServices.GCHandleType.Pinned);
        }

        protected override void Dispose(bool disposing)
        {
            // IsAllocated guards against freeing twice when Dispose runs more than once.
            if (dayStatesPin.IsAllocated)
                dayStatesPin.Free();
            base.Dispose(disposing);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Reads the current calendar style and adds the day-state bit, keeping any style bits
            // already set.
            int curStyle = (int)User32.SendMessage(Handle, (uint)DTM_GETMCSTYLE, IntPtr.Zero, IntPtr.Zero);
            curStyle |= MCS_DAYSTATE;
            User32.SendMessage(Handle, (uint)DTM_SETMCSTYLE, IntPtr.Zero, (IntPtr)curStyle);
            Trace.WriteLine("set style: " + curStyle);

            base.OnHandleCreated(e);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // WinForms delivers a child's notifications to the control itself as WM_REFLECT +
            // WM_NOTIFY, so both forms are checked.
            if (m.Msg == WM_REFLECT + WM_NOTIFY || m.Msg == WM_NOTIFY)
            {
                NMHDR nmhdr = (NMHDR)m.GetLParam(typeof(NMHDR));

                switch (nmhdr.code)
                {
                    case DTN_DROPDOWN:
                        {
                            Trace.WriteLine("Got new dropdown");

                            // Sets the day-state bit directly on the drop-down calendar window if
                            // it is missing, so the calendar then sends MCN_GETDAYSTATE.
                            IntPtr hMonthCal = User32.SendMessage(m.HWnd, (uint)DTM_GETMONTHCAL, IntPtr.Zero, IntPtr.Zero);
                            Trace.WriteLine("hWnd: " + hMonthCal);
                            int curStyle = GetWindowLong(hMonthCal, GWL_STYLE);
                            Trace.WriteLine("Initial style: " + curStyle);
                            if ((curStyle & MCS_DAYSTATE) == 0)
                            {
                                curStyle |= MCS_DAYSTATE;
                                SetWindowLong(hMonthCal, GWL_STYLE, curStyle);
                                Trace.WriteLine("Set style: " + curStyle);
                                curStyle = GetWindowLong(hMonthCal, GWL_STYLE);
                                Trace.WriteLine("Final style: " + curStyle);
                            }
                            break;
                        }

                    case MCN_GETDAYSTATE:
                        {
                            // Reads the full day-state request, whose first member is the header
                            // already decoded above.
                            NMDAYSTATE dayState = (NMDAYSTATE)m.GetLParam(typeof(NMDAYSTATE));
                            Trace.WriteLine("Getting day state from " + dayState.stStart.ToDateTime().ToString() + " to " + dayState.stStart.ToDateTime().AddMonths(dayState.cDayState).AddDays(-1).ToString());

                            // Clears all three masks so bits from an earlier request don't carry
                            // over.
                            for (int i = 0; i < 3; i++)
                                dayStates[i] = 0;

                            System.DateTime monthStart = dayState.stStart.ToDateTime().Date;
                            // Last visible day: start plus cDayState months minus one day, e.g. a
                            // start on the 1st with cDayState 3 ends on the last day of the third
                            // month.
                            System.DateTime monthEnd = monthStart.AddMonths(dayState.cDayState).AddDays(-1);

                            for (DateTime cur = monthStart; cur <= monthEnd; cur = cur.AddDays(1))
                            {
                                if (Array.IndexOf(boldedDates, cur) >= 0)
                                {
                                    // Slot is the month distance from the first visible month;
                                    // across a year boundary, December to January gives 1 - 12 =
                                    // -11, plus 12, slot 1.
                                    int offset = cur.Month - monthStart.Month;
                                    if (offset < 0)
                                        offset += 12;
                                    // Sets bit Day-1 in that month's mask, e.g. the 5th sets bit
                                    // 4.
                                    dayStates[offset] |= 1U << (cur.Day - 1);
                                }
                            }

                            // Writes the pinned buffer's address into the request and copies the
                            // struct back over the caller's memory so the calendar reads the
                            // masks.
                            dayState.prgDayState = dayStatesPin.AddrOfPinnedObject();
                            System.Runtime.InteropServices.Marshal.StructureToPtr(dayState, m.LParam, false);
                            // Returns without calling base.WndProc, so the default handling does
                            // not run for this notification.
                            return;
                        }
                }
            }

            base.WndProc(ref m);
        }
    }
}

namespace dorraNo.Console.Grapher.Viewer
{
    public partial class GraphView : Form
    {
        #region Instance data
        /// <summary>
        /// Assigned in GraphView_Load; methods that draw need it set first.
        /// </summary>
        private GraphPane pane;
        /// <summary>
        /// Inclusive day range shown on the X axis; both hold dates only.
        /// </summary>
        private DateTime endDate = DateTime.Today;
        private DateTime startDate = DateTime.Today;
        /// <summary>
        /// Sources in the order they were checked; every entry has a matching seriesItems key.
        /// </summary>
        private List<IGraphDataSource> loadedData = new List<IGraphDataSource>();
        private Dictionary<IGraphDataSource, GraphSeries> seriesItems = new Dictionary<IGraphDataSource, GraphSeries>();
        /// <summary>
        /// True while the bar style is selected; decides each series' aggregation, including series
        /// added later.
        /// </summary>
        private bool aggregated;

        /// <summary>
        /// While true, UpdateGraph returns at once; used to suppress redraws during setup and bulk
        /// tree changes.
        /// </summary>
        private bool blockUpdate;
        #endregion Instance data

        public GraphView()
        {
            // prevent axis updates prematurely
            blockUpdate = true;

            InitializeComponent();
            
            Icon = Properties.Resources.Icon;

            // Raises SelectedIndexChanged, which runs UpdateDates; blockUpdate keeps UpdateGraph
            // from touching pane, still null until Load.
            datePeriod.SelectedIndex = 0;

            blockUpdate = false;
        }

        private void GraphView_Load(object sender, EventArgs e)
        {
            // When a console window handle is known, it is sent a message carrying this form's
            // handle; FormClosed sends a paired message.
            if (Program.ConsoleHandle != IntPtr.Zero)
                User32.SendMessage(Program.ConsoleHandle, 0x81CA, this.Handle, IntPtr.Zero);

            // Sources must be in the tree before the saved selections below can be matched against
            // it.
            AddSources();

            pane = graph.GraphPane;
            pane.Border = new Border(System.Drawing.Color.WhiteSmoke, 70);
            // allow room for axis labels
            pane.Margin.All = pane.Border.Width;
            pane.IsFontsScaled = false;

            pane.Legend.IsVisible = false;
            pane.Title.IsVisible = false;
            pane.Legend.Position = LegendPos.Bottom;
            graph.IsShowPointValues = true;

            pane.BarSettings.MinBarGap = 0;
            pane.BarSettings.MinClusterGap = 0;

            pane.XAxis.Title.Text = "Time";
            pane.XAxis.Type = AxisType.Date;
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.MajorGrid.Color = System.Drawing.Color.LightGray;
            pane.XAxis.Scale.FontSpec.Angle = 90;

            pane.YAxis.Title.Text = "Value";
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.Color = System.Drawing.Color.LightGray;

            pane.Y2Axis.Title.Text = "Value (on/off)";
            pane.Y2Axis.IsVisible = false;
            pane.Y2Axis.MajorGrid.IsVisible = true;
            pane.Y2Axis.MajorGrid.Color = System.Drawing.Color.LightGray;

            // Restores saved selections by checking the first tree node whose source has the same
            // type and Id. Checking it raises AfterCheck, which adds the series, so pane must
            // already be set up above.
            foreach (GraphInfo gi in Program.LoadGraphSources)
            {
                bool found = false;
                foreach (TreeNode node in sourceList.Nodes)
                {
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        // Only child nodes are compared; every one of them has a source in Tag
                        // from AddSources.
                        if (subNode.Tag.GetType() == gi.DataSourceType &&
                            ((IGraphDataSource)subNode.Tag).Id == gi.Id)
                        {
                            subNode.Checked = true;
                            found = true;
                        }

                        if (found)
                            break;
                    }

                    if (found)
                        break;
                }
            }

            // Resets the X axis to the current date range once all restored series are in.
            UpdateGraph(true);
        }

        private void AddSources()
        {
            foreach (Type t in new Type[] { 
                typeof(IODeviceEnum), typeof(TripwireCounterEnum) })
            {
                // Each enumerator type needs a parameterless constructor; its sources become
                // children of a group node.
                IGraphDataSourceEnum enumerator = (IGraphDataSourceEnum)Activator.CreateInstance(t);
                // Group nodes keep a null Tag, which is how sourceList_AfterCheck tells them from
                // source nodes.
                TreeNode parentNode = sourceList.Nodes.Add(enumerator.GroupName);
                foreach (IGraphDataSource source in enumerator.EnumSources())
                {
                    TreeNode sourceNode = parentNode.Nodes.Add(source.Name);
                    sourceNode.Tag = source;
                }
                parentNode.Expand();
            }
        }

        private void sourceList_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Each child whose state changes raises AfterCheck again and adds or removes its own
            // series. blockUpdate holds back their redraws so one UpdateGraph runs after the loop.
            // Children already in the new state are skipped so they are not added or removed
            // twice.
            if (e.Node.Tag == null) 
            {
                // must check/uncheck child nodes to reflect this change
                blockUpdate = true;
                foreach (TreeNode sub in e.Node.Nodes)
                {
                    if (sub.Checked != e.Node.Checked)
                        sub.Checked = e.Node.Checked;
                }
                blockUpdate = false;
            } else if (e.Node.Checked) 
            {
                IGraphDataSource data = (IGraphDataSource)e.Node.Tag;
                AddDataSeries(data, e.Node);
            } else 
            {
                IGraphDataSource data = (IGraphDataSource)e.Node.Tag;
                RemoveDataSource(data, e.Node);
            }

            // false keeps the current axis limits so toggling a source does not reset zoom.
            UpdateGraph(false);
            UpdateBoldedDates();
        }

        /// <summary>
        /// Gathers every loaded source's available dates, duplicates included, and gives each
        /// picker its own copy.
        /// </summary>
        private void UpdateBoldedDates()
        {
            List<DateTime> boldedDates = new List<DateTime>();

            foreach (IGraphDataSource data in loadedData)
            {
                boldedDates.AddRange(data.AvailableDates);
            }

            this.datePicker.BoldedDates = boldedDates.ToArray();
            this.datePicker2.BoldedDates = boldedDates.ToArray();
        }

        private void datePicker_ValueChanged(object sender, EventArgs e)
        {
            UpdateDates();
        }

        private void datePeriod_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDates();

            // Index 4 is the Custom entry; only then is the start date picker usable.
            bool enabled = ((ComboBox)sender).SelectedIndex == 4; // custom
            dateLabel2.Enabled = enabled;
            datePicker2.Enabled = enabled;
        }

        private void UpdateDates()
        {
            int dateOffset = 0;

            switch (this.datePeriod.SelectedIndex)
            {
                // Offsets count days back from the end date, inclusive: week 6 gives 7 days, month
                // 30 gives 31.
                case 0: // day
                    dateOffset = 0;
                    break;
                case 1: // week
                    dateOffset = 6;
                    break;
                case 2: // 2 weeks
                    dateOffset = 13;
                    break;
                case 3: // month
                    dateOffset = 30;
                    break;
                case 4: // custom
                default:
                    dateOffset = 0;
                    break;
            }
            

            // cheap approximation ignoring leap years etc.
            if (datePeriod.SelectedIndex != 4)
            {
                // first date changed, so force end date to be the same date
                endDate = datePicker.Value.Date;
                // Fixed periods take the end date from the first picker only, e.g. end on the 20th
                // with 2 weeks gives a start on the 7th.
                startDate = endDate.AddDays(-dateOffset);
            }
            else
            {
                // ensure that start date is before end date, and 
                // swap if necessary
                // This compares full values including time of day, then keeps only the dates.
                // startDate never follows endDate.
                if (DateTime.Compare(datePicker.Value, datePicker2.Value) > 0)
                {
                    startDate = datePicker2.Value.Date;
                    endDate = datePicker.Value.Date;
                }
                else
                {
                    startDate = datePicker.Value.Date;
                    endDate = datePicker2.Value.Date;
                }
            }

            // Reloads data for the new range before rescaling, so the axis covers freshly loaded
            // points.
            RefreshAllSeries();
            UpdateGraph(true);
        }

        /// <summary>
        /// Recalculates the axis scaling/limits.
        /// </summary>
        /// <param name="reset">Reset limits to defaults</param>
        private void UpdateGraph(bool reset)
        {
            if (blockUpdate)
                return;

            // ensure the axis is shown as appropriate
            bool axisVisible = false;
            foreach (IGraphDataSource data in loadedData)
            {
                // The secondary axis is shown if any loaded source is OnOffBinary, and hidden
                // otherwise.
                if (data.Type == GraphType.OnOffBinary)
                {
                    axisVisible = true;
                    break;
                }
            }
            pane.Y2Axis.IsVisible = axisVisible;

            if (reset)
            {
                // Axis values are OLE Automation dates, where one day is 1.0. The max is one day
                // past endDate so the whole last day shows; a single-day range spans exactly 1.0.
                pane.XAxis.Scale.Min = this.startDate.ToOADate();
                pane.XAxis.Scale.Max = this.endDate.AddDays(1).ToOADate();
            }

            // AxisChange recalculates scales from the current data and limits; Refresh then
            // redraws the control.
            graph.AxisChange();
            graph.Refresh();
        }

        private void styleButton_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler; the button that raised the event decides the
            // mode.
            if (sender == styleBar)
                aggregated = true;
            else
                aggregated = false;

            foreach (IGraphDataSource data in loadedData)
            {
                // Every loaded source has an entry here, so the lookup does not fail while the two
                // collections stay in step.
                GraphSeries series = seriesItems[data];
                // Bar style sums values per day; line style uses no aggregation with an hourly
                // period.
                if (aggregated)
                    series.SetAggregation(Aggregate.Sum, AggregatePeriod.Day);
                else
                    series.SetAggregation(Aggregate.None, AggregatePeriod.Hour);
            }

            RefreshAllSeries();
            UpdateGraph(true);
        }

        private GraphSeries AddDataSeries(IGraphDataSource data, TreeNode node)
        {
            // add to lists
            loadedData.Add(data);
            // Registered in both collections before loading, so a source that fails to load is
            // still tracked and can be removed normally.
            GraphSeries series = new GraphSeries(pane, data);
            this.seriesItems.Add(data, series);

            if (aggregated)
                series.SetAggregation(Aggregate.Sum, AggregatePeriod.Day);
            else
                series.SetAggregation(Aggregate.None, AggregatePeriod.Hour);

            if (node != null)
            {
                // Picks the matching tree icon; ColourIndex 2 gives key "colour2", one of the keys
                // colour0 to colour5 set on sourceListImages.
                node.ImageKey = "colour" + series.ColourIndex.ToString();
                node.SelectedImageKey = node.ImageKey;
            }

            // A load failure is shown in a message box rather than thrown, so one bad source
            // doesn't stop the check.
            try
            {
                series.SetDates(this.startDate, this.endDate);
            }
            catch (Exception err)
            {
                MessageBox.Show(
                    "There was an error loading the data for the '" + series.Name + "' series:\n" + err.Message,
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            return series;
        }

        private void RemoveDataSource(IGraphDataSource data, TreeNode node)
        {
            if (node != null)
            {
                // Image 0 is the "none" icon, clearing the series colour from the node.
                node.ImageIndex = 0;
                node.SelectedImageIndex = 0;
            }

            // Disposes the series before dropping it; data must have been added by AddDataSeries,
            // or this lookup throws.
            this.seriesItems[data].Dispose();
            this.seriesItems.Remove(data);

            loadedData.Remove(data);
        }

        private void RefreshAllSeries()
        {
            foreach (IGraphDataSource data in loadedData)
            {
                GraphSeries series = seriesItems[data];

                // Each series is reloaded separately; an error for one is reported and the rest
                // still load.
                try
                {
                    series.SetDates(this.startDate, this.endDate);
                }
                catch (Exception err)
                {
                    MessageBox.Show(
                        "There was an error loading the data for the '" + series.Name + "' series:\n" + err.Message,
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        private void GraphView_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (Program.ConsoleHandle != IntPtr.Zero)
            {
                User32.SendMessage(Program.ConsoleHandle, 0x81C9, this.Handle, IntPtr.Zero);
            }
        }
    }
}

namespace dorraNo.Utils
{
    /// <summary>
    /// Represents a Windows coordinate structure.
    /// </summary>
    /// <remarks>
    /// WindowPosition can be initialized with a Windows RECT pointer or a
    /// Windows location and size.  There are Location and Size properties to
    /// return System.Drawing.Point and System.Drawing.Size objects for
    /// setting the respective properties of Form objects.
    /// </remarks>
    internal struct WindowPosition
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        /// <summary>
        /// Instantiates a WindowPosition instance with location and
        /// dimensions.
        /// </summary>
        public WindowPosition(int left, int top, int width, int height)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Instantiates a WindowPosition instance with a Point and Size.
        /// </summary>
        public WindowPosition(System.Drawing.Point location, System.Drawing.Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// Instantiates a WindowPosition instance with a Windows Form's
        /// location and size properties.
        /// </summary>
        public WindowPosition(System.Windows.Forms.Form form)
            : this(form.Location, form.Size)
        {
        }

        /// <summary>
        /// Instantiates a WindowPosition instance from a Windows RECT pointer.
        /// </summary>
        public WindowPosition(IntPtr ptr)
        {
            // A RECT is four consecutive 32-bit ints: left, top, right and bottom, at byte offsets
            // 0, 4, 8 and 12.
            this.Left = Marshal.ReadInt32(ptr);
            this.Top = Marshal.ReadInt32(ptr + 4);
            // A RECT holds right and bottom, so the size is taken from them.
            this.Width = Marshal.ReadInt32(ptr + 8) - this.Left;
            this.Height = Marshal.ReadInt32(ptr + 12) - this.Top;
        }

        /// <summary>
        /// Returns a System.Drawing.Point object.
        /// </summary>
        public System.Drawing.Point Location
        {
            get { return new System.Drawing.Point(Left, Top); }
        }

        /// <summary>
        /// Returns a System.Drawing.Size object.
        /// </summary>
        public System.Drawing.Size Size
        {
            get
            {
                // A zero or negative dimension yields Size.Empty, e.g. Width 0 with Height 50
                // gives Empty rather than a 0-by-50 size.
                if (Width <= 0 || Height <= 0)
                    return System.Drawing.Size.Empty;

                return new System.Drawing.Size(Width, Height);
            }
        }
    }

    internal static class Windows
	{
        /// <summary>
        /// Releases mouse capture and posts a non-client left-button press with dragType as the
        /// hit-test code. Windows then starts its own move or resize loop for that part of the
        /// window.
        /// </summary>
        internal static void DragWindow(System.IntPtr handle, int dragType)
        {
            User32.ReleaseCapture();
            User32.PostMessage(handle, User32.WM_NCLBUTTONDOWN, new System.IntPtr(dragType), System.IntPtr.Zero);
        }
    }
}
