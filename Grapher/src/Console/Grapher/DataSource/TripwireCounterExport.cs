/*
 * Makes tripwire counter exports graphable: TripwireCounterEnum reads tripwire/names.txt through
 * DataLog and yields one TripwireCounterExport per non-blank line, and each export reads its day
 * files from tripwire/<id>/ with DataLog's shared parsing, always as plain values.
 */
using System;
using System.Collections.Generic;

namespace dorraNo.Console.Grapher.DataSource {
	/// <summary>
	/// The counts a feed's tripwire counter exported, under tripwire/&lt;feed&gt;-&lt;counter&gt;/.
	/// tripwire/names.txt names each counter: "feed-counter&lt;tab&gt;name".
	/// </summary>
	public class TripwireCounterExport : IGraphDataSource {
		private readonly String id;
		private readonly String name;

		public TripwireCounterExport(String id, String name) {
			this.id = id;
			this.name = name;
		}

		public String Id { get { return id; } }
		public String Name { get { return name; } }
		public GraphType Type { get { return GraphType.Value; } }

		public IEnumerable<DateTime> AvailableDates {
			// The folder is rescanned on each read; a missing folder gives no dates.
			get { return DataLog.AvailableDates(DataLog.Folder("tripwire", id)); }
		}

		public List<KeyValuePair<DateTime, Double>> ReadValues(DateTime startDate, DateTime endDate) {
			return DataLog.ReadValues(DataLog.Folder("tripwire", id), startDate, endDate);
		}
	}

	/// <summary>
	/// The tripwire counters group: each counter in tripwire/names.txt.
	/// </summary>
	public class TripwireCounterEnum : IGraphDataSourceEnum {
		public String GroupName { get { return "Tripwire counters"; } }

		public IEnumerable<IGraphDataSource> EnumSources() {
			foreach ( String[] fields in DataLog.ReadNames(DataLog.Folder("tripwire", "names.txt")) ) {
				// The last field is the name, so a line with one field names the counter by its
				// id.
				yield return new TripwireCounterExport(fields[0], fields[fields.Length - 1]);
			}
		}
	}
}
