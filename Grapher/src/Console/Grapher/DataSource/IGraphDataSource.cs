using System;
using System.Collections.Generic;

namespace dorraNo.Console.Grapher.DataSource {
	/// <summary>
	/// The kind of values a source logs.
	/// </summary>
	public enum GraphType {
		/// <summary>Measured values, drawn against the main Y axis.</summary>
		Value,
		/// <summary>On/off states (0 or 1), drawn against the second Y axis.</summary>
		OnOffBinary
	}

	/// <summary>
	/// One series of logged values, kept as one file a day.
	/// </summary>
	public interface IGraphDataSource {
		String Id { get; }
		String Name { get; }
		GraphType Type { get; }

		/// <summary>
		/// The days that have logged values, in order.
		/// </summary>
		IEnumerable<DateTime> AvailableDates { get; }

		/// <summary>
		/// The values logged from the start of startDate to the end of endDate, in time order.
		/// </summary>
		List<KeyValuePair<DateTime, Double>> ReadValues(DateTime startDate, DateTime endDate);
	}

	/// <summary>
	/// A group of sources in the source tree.
	/// </summary>
	public interface IGraphDataSourceEnum {
		String GroupName { get; }
		IEnumerable<IGraphDataSource> EnumSources();
	}
}
