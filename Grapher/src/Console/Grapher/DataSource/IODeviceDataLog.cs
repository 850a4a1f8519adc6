using System;
using System.Collections.Generic;

namespace dorraNo.Console.Grapher.DataSource {
	/// <summary>
	/// The values an I/O device logged, under io/&lt;device id&gt;/. io/names.txt names each device:
	/// "id&lt;tab&gt;onoff|value&lt;tab&gt;name".
	/// </summary>
	public class IODeviceDataLog : IGraphDataSource {
		private readonly String id;
		private readonly String name;
		private readonly GraphType type;

		public IODeviceDataLog(String id, String name, GraphType type) {
			this.id = id;
			this.name = name;
			this.type = type;
		}

		public String Id { get { return id; } }
		public String Name { get { return name; } }
		public GraphType Type { get { return type; } }

		public IEnumerable<DateTime> AvailableDates {
			get { return DataLog.AvailableDates(DataLog.Folder("io", id)); }
		}

		public List<KeyValuePair<DateTime, Double>> ReadValues(DateTime startDate, DateTime endDate) {
			return DataLog.ReadValues(DataLog.Folder("io", id), startDate, endDate);
		}
	}

	/// <summary>
	/// The power the I/O devices used, under power/.
	/// </summary>
	public class IODevicePowerUsage : IGraphDataSource {
		public String Id { get { return String.Empty; } }
		public String Name { get { return "Power usage"; } }
		public GraphType Type { get { return GraphType.Value; } }

		public IEnumerable<DateTime> AvailableDates {
			get { return DataLog.AvailableDates(DataLog.Folder("power")); }
		}

		public List<KeyValuePair<DateTime, Double>> ReadValues(DateTime startDate, DateTime endDate) {
			return DataLog.ReadValues(DataLog.Folder("power"), startDate, endDate);
		}
	}

	/// <summary>
	/// The I/O devices group: each device in io/names.txt, then the power usage.
	/// </summary>
	public class IODeviceEnum : IGraphDataSourceEnum {
		public String GroupName { get { return "I/O devices"; } }

		public IEnumerable<IGraphDataSource> EnumSources() {
			foreach ( String[] fields in DataLog.ReadNames(DataLog.Folder("io", "names.txt")) ) {
				yield return new IODeviceDataLog(fields[0], fields[2], fields[1] == "onoff" ? GraphType.OnOffBinary : GraphType.Value);
			}
			yield return new IODevicePowerUsage();
		}
	}
}
