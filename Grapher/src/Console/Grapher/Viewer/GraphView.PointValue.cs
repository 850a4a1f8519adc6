using System;
using ZedGraph;

namespace dorraNo.Console.Grapher.Viewer {
	public partial class GraphView {
		/// <summary>
		/// The text shown for a hovered point: its series, time and value.
		/// </summary>
		private String graph_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt) {
			PointPair point = curve[iPt];
			String time = curve is BarItem ? DateTime.FromOADate(point.X).ToString("yyyy-MM-dd") : DateTime.FromOADate(point.X).ToString("yyyy-MM-dd HH:mm:ss");
			return curve.Label.Text + ", " + time + ", " + point.Y.ToString();
		}
	}
}
