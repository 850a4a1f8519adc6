using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace dorraNo.Console.Grapher.DataSource {
	/// <summary>
	/// The console's logged data, under the folder named by the DataFolder setting (relative to
	/// the program's folder). A source's days are files named yyyyMMdd.txt, one value a line:
	/// "HH:mm:ss&lt;tab&gt;value". Sources are named in a names.txt of "id&lt;tab&gt;...&lt;tab&gt;name" lines.
	/// </summary>
	internal static class DataLog {
		public static String Folder(params String[] parts) {
			String folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFolder"] ?? "data");
			foreach ( String part in parts ) {
				folder = Path.Combine(folder, part);
			}
			return folder;
		}

		/// <summary>
		/// The tab-separated fields of each line of a names.txt file; none when it is missing.
		/// </summary>
		public static IEnumerable<String[]> ReadNames(String file) {
			if ( !File.Exists(file) ) {
				yield break;
			}
			foreach ( String line in File.ReadAllLines(file) ) {
				if ( line.Trim() != String.Empty ) {
					yield return line.Split('\t');
				}
			}
		}

		public static IEnumerable<DateTime> AvailableDates(String folder) {
			List<DateTime> dates = new List<DateTime>();
			if ( Directory.Exists(folder) ) {
				foreach ( String file in Directory.GetFiles(folder, "*.txt") ) {
					DateTime date;
					if ( DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ) {
						dates.Add(date);
					}
				}
			}
			dates.Sort();
			return dates;
		}

		public static List<KeyValuePair<DateTime, Double>> ReadValues(String folder, DateTime startDate, DateTime endDate) {
			List<KeyValuePair<DateTime, Double>> values = new List<KeyValuePair<DateTime, Double>>();
			for ( DateTime day = startDate.Date; day <= endDate.Date; day = day.AddDays(1) ) {
				String file = Path.Combine(folder, day.ToString("yyyyMMdd") + ".txt");
				if ( !File.Exists(file) ) {
					continue;
				}
				foreach ( String line in File.ReadAllLines(file) ) {
					String[] fields = line.Split('\t');
					if ( fields.Length < 2 ) {
						continue;
					}
					DateTime time = day + TimeSpan.ParseExact(fields[0], @"hh\:mm\:ss", CultureInfo.InvariantCulture);
					values.Add(new KeyValuePair<DateTime, Double>(time, Double.Parse(fields[1], CultureInfo.InvariantCulture)));
				}
			}
			values.Sort((a, b) => a.Key.CompareTo(b.Key));
			return values;
		}
	}
}
