using System;
using System.Collections.Generic;
using System.Drawing;
using dorraNo.Console.Grapher.DataSource;
using ZedGraph;

namespace dorraNo.Console.Grapher {
	/// <summary>
	/// How the logged values are combined for each period.
	/// </summary>
	public enum Aggregate {
		/// <summary>The values as logged.</summary>
		None,
		/// <summary>The sum of the values in each period.</summary>
		Sum
	}

	public enum AggregatePeriod {
		Hour,
		Day
	}

	/// <summary>
	/// A source's curve on the graph pane: lines of the values as logged, or bars of daily sums.
	/// On/off sources are drawn against the second Y axis.
	/// </summary>
	public class GraphSeries : IDisposable {
		/// <summary>
		/// The curve colours, in the order of the source list's images colour0 to colour5.
		/// </summary>
		private static readonly Color[] colours = {
			Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Teal
		};

		private readonly GraphPane pane;
		private readonly IGraphDataSource data;
		private readonly int colourIndex;
		private Aggregate aggregate = Aggregate.None;
		private AggregatePeriod period = AggregatePeriod.Hour;
		private CurveItem curve;

		public GraphSeries(GraphPane pane, IGraphDataSource data) {
			this.pane = pane;
			this.data = data;

			// The first colour no other series on the pane uses.
			List<int> used = new List<int>();
			foreach ( CurveItem item in pane.CurveList ) {
				if ( item.Tag is int ) {
					used.Add((int) item.Tag);
				}
			}
			colourIndex = 0;
			while ( colourIndex < colours.Length - 1 && used.Contains(colourIndex) ) {
				colourIndex++;
			}
		}

		public int ColourIndex {
			get { return colourIndex; }
		}

		public String Name {
			get { return data.Name; }
		}

		public CurveItem Curve {
			get { return curve; }
		}

		public void SetAggregation(Aggregate aggregate, AggregatePeriod period) {
			this.aggregate = aggregate;
			this.period = period;
		}

		/// <summary>
		/// Reads the source for the days from startDate to endDate inclusive and redraws the curve.
		/// </summary>
		public void SetDates(DateTime startDate, DateTime endDate) {
			List<KeyValuePair<DateTime, Double>> values = data.ReadValues(startDate, endDate);
			PointPairList points = new PointPairList();

			if ( aggregate == Aggregate.None ) {
				foreach ( KeyValuePair<DateTime, Double> value in values ) {
					points.Add(value.Key.ToOADate(), value.Value);
				}
			} else {
				// One sum per period, placed at the middle of the period.
				SortedDictionary<DateTime, Double> sums = new SortedDictionary<DateTime, Double>();
				foreach ( KeyValuePair<DateTime, Double> value in values ) {
					DateTime start = period == AggregatePeriod.Day ? value.Key.Date : value.Key.Date.AddHours(value.Key.Hour);
					Double sum;
					sums.TryGetValue(start, out sum);
					sums[start] = sum + value.Value;
				}
				TimeSpan half = period == AggregatePeriod.Day ? TimeSpan.FromHours(12) : TimeSpan.FromMinutes(30);
				foreach ( KeyValuePair<DateTime, Double> sum in sums ) {
					points.Add((sum.Key + half).ToOADate(), sum.Value);
				}
			}

			RemoveCurve();
			if ( aggregate == Aggregate.None ) {
				LineItem line = new LineItem(data.Name, points, colours[colourIndex], SymbolType.None);
				if ( data.Type == GraphType.OnOffBinary ) {
					line.Line.StepType = StepType.ForwardStep;
				}
				curve = line;
			} else {
				curve = new BarItem(data.Name, points, colours[colourIndex]);
			}
			curve.IsY2Axis = data.Type == GraphType.OnOffBinary;
			curve.Tag = colourIndex;
			pane.CurveList.Add(curve);
		}

		private void RemoveCurve() {
			if ( curve != null ) {
				pane.CurveList.Remove(curve);
				curve = null;
			}
		}

		/// <summary>
		/// Takes the curve off the pane.
		/// </summary>
		public void Dispose() {
			RemoveCurve();
		}
	}
}
